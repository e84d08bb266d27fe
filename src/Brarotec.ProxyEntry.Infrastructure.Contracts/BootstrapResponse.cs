/*
 * Carries the connection details returned at bootstrap: TCP endpoint, public host, a token with
 * its time-to-live, and optional multiplexed-TCP and WebSocket uplink endpoints.
 */
namespace Brarotec.ProxyEntry.Infrastructure.Contracts;

public sealed class BootstrapResponse
{
    public required string TcpEndpoint { get; init; }
    public required string PublicHost { get; init; }
    public required string Token { get; init; }
    public required int Ttl { get; init; }
    public string? MuxTcpEndpoint { get; init; }
    public string? WssUplinkEndpoint { get; init; }
    public string Version { get; init; } = "1.0";
}
