/*
 * Wraps a start control envelope in a TunnelControl frame, writes it to an in-memory stream, reads
 * it back, validates it and decodes it again. It then picks public URLs for a set of aliases. When
 * a base URL is passed as the first argument, it also asks that server for an uplink endpoint and
 * checks its health. The stream steps must run in order: write, rewind, then read.
 */
using Brarotec.ProxyEntry.Client;
using Brarotec.TunnelServer.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;
using Brarotec.TunnelServer.Infrastructure.Contracts.Extensions;
using Brarotec.TunnelServer.Infrastructure.Contracts.Validation;
using Microsoft.Extensions.Logging.Abstractions;

// 1. A start envelope sent as a TunnelControl frame through a stream, read back and checked.
var start = new ControlEnvelope
{
    Op = ControlVocabulary.OpStart, CommandId = Guid.NewGuid(), LicenseId = Guid.NewGuid(), TunnelId = Guid.NewGuid(),
    DesiredState = ControlVocabulary.StateRunning, IssuedBy = ControlVocabulary.IssuerCli, IssuedAtUtc = DateTimeOffset.UtcNow
};
using var pipe = new MemoryStream();
await pipe.WriteTunnelFrameAsync(TunnelFrameFactory.CreateTunnelControlFrame(Guid.NewGuid(), start));
// Writing leaves the position at the end of the stream, so without this rewind the read would find
// no bytes.
pipe.Position = 0;
var frame = await pipe.ReadTunnelFrameAsync();
// The frame is validated before the envelope is decoded, so a malformed frame throws here and
// stops the program.
FrameValidator.ValidateFrame(frame);
// The return value is ignored; if decoding fails, received is null and IsValid reports "envelope
// is null" as the reason.
TunnelFrameFactory.TryReadControlEnvelope(frame, out var received);
var valid = ControlVocabulary.IsValid(received, out var reason);
Console.WriteLine($"control: op={received?.Op} valid={valid}{(valid ? "" : " reason=" + reason)}");

// 2. Public URLs picked for a tunnel's aliases.
var publicDomain = new Uri("https://tunnel.example");
TunnelAlias[] aliases =
[
    TunnelAlias.FromSubdomain("3f2504e0-4f89-11d3-9a0c-0305e82c3301", isUuid: true),
    TunnelAlias.FromSubdomain("myapp-e2", isUuid: false),
    TunnelAlias.FromCustomDomain("app.own.example"),
];
// The human alias value "myapp-e2" loses its -e2 suffix when its URL is built, while the UUID
// value is kept whole.
var primary = PublicAddressResolver.SelectPrimary(aliases, publicDomain);
Console.WriteLine($"primary: {primary}");
// The primary URL is passed in so that it is left out of the additional list.
Console.WriteLine($"additional: {string.Join(", ", PublicAddressResolver.SelectAdditional(aliases, publicDomain, primary))}");

// 3. With a proxy entry's base URL: bootstrap and health check.
if (args.Length > 0)
{
    // Trimming the slash stops the appended "/bootstrap/uplink" path from starting with a double
    // slash.
    var baseUrl = args[0].TrimEnd('/');
    try
    {
        // Bootstrap errors are caught and printed, so the health check below still runs after a
        // failed or timed-out bootstrap.
        var bootstrap = new BootstrapClient(new HttpClient { Timeout = TimeSpan.FromSeconds(10) }, NullLogger<BootstrapClient>.Instance);
        var uplink = await bootstrap.GetUplinkEndpointAsync(baseUrl + "/bootstrap/uplink", Guid.NewGuid(), CancellationToken.None);
        Console.WriteLine($"bootstrap: endpoint={uplink.TcpEndpoint} ttl={uplink.Ttl}s");
    }
    catch (Exception ex)
    {
        Console.WriteLine($"bootstrap: error: {ex.Message}");
    }

    // The health client is disposed when the if block ends.
    using var health = new HealthCheckClient();
    var result = await health.CheckHealthAsync(baseUrl);
    // The error text is appended only when the result carries one.
    Console.WriteLine($"health: {result.Status}{(result.ErrorMessage is null ? "" : " " + result.ErrorMessage)}");
}
