/*
 * Tests for the proxy entry's bootstrap client, health check client, payload reader and metadata
 * mapper. They use OneShotServer, a one-request HTTP/1.1 server on a loopback port. It returns the
 * request line it saw, so a test can assert both the client's parsed result and the method and
 * path it sent. Failure cases check the exception type and the message text that the bootstrap and
 * health clients produce.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brarotec.ProxyEntry.Client;
using Brarotec.ProxyEntry.Infrastructure.Contracts;
using Brarotec.ProxyEntry.Infrastructure.Contracts.Mappers;
using Microsoft.Extensions.Logging.Abstractions;

namespace Brarotec.Tests;

public class ProxyEntryClientTests
{
    /// <summary>Answers one HTTP/1.1 request on 127.0.0.1 with a fixed response, after an optional delay.</summary>
    private sealed class OneShotServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which BaseUrl reads back after Start.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly CancellationTokenSource _stop = new();

        public OneShotServer(int status, string body = "", string headers = "", TimeSpan delay = default)
        {
            _listener.Start();
            // Content-Length counts UTF-8 bytes, not characters, so non-ASCII bodies are framed
            // correctly.
            var bytes = Encoding.UTF8.GetByteCount(body);
            // Serving starts in the constructor. Served completes with the request line once the
            // response is written.
            Served = Serve($"HTTP/1.1 {status} Status\r\n{headers}Content-Length: {bytes}\r\nConnection: close\r\n\r\n{body}", delay);
        }

        public string BaseUrl => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";

        public Task<string> Served { get; }

        private async Task<string> Serve(string response, TimeSpan delay)
        {
            // Accepts exactly one connection. Any later request finds nothing serving it.
            using var client = await _listener.AcceptTcpClientAsync(_stop.Token);
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var requestLine = await reader.ReadLineAsync(_stop.Token) ?? "";
            // Skips the headers up to the blank line. Reaching the end of the stream returns null,
            // which also ends the loop.
            while (!string.IsNullOrEmpty(await reader.ReadLineAsync(_stop.Token))) { }
            // The delay comes after the request is read, so a client timeout fires while it waits
            // for the response.
            await Task.Delay(delay, _stop.Token);
            await stream.WriteAsync(Encoding.UTF8.GetBytes(response), _stop.Token);
            return requestLine;
        }

        public void Dispose()
        {
            // Cancelling ends a pending accept, read or delay. Stopping the listener frees the
            // port.
            _stop.Cancel();
            _listener.Stop();
        }
    }

    private const string Uplink = """{"TcpEndpoint":"edge.example:7000","PublicHost":"u1.tunnel.example","Token":"tok","Ttl":300}""";

    /// <summary>
    /// The client timeout defaults to ten seconds. The timeout test shortens it.
    /// </summary>
    private static Task<BootstrapResponse> Bootstrap(string url, TimeSpan? timeout = null) =>
        new BootstrapClient(new HttpClient { Timeout = timeout ?? TimeSpan.FromSeconds(10) }, NullLogger<BootstrapClient>.Instance)
            .GetUplinkEndpointAsync(url, Guid.NewGuid(), CancellationToken.None);

    private static string FreePort()
    {
        // Binds a free port and then releases it, giving a URL where nothing is listening.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    [Fact]
    public async Task BootstrapReturnsTheUplinkEndpoint()
    {
        using var server = new OneShotServer(200, Uplink, "Content-Type: application/json\r\n");

        var response = await Bootstrap(server.BaseUrl + "/bootstrap/uplink");

        Assert.Equal(("edge.example:7000", "u1.tunnel.example", "tok", 300), (response.TcpEndpoint, response.PublicHost, response.Token, response.Ttl));
        // The client sends a GET to the path it was given.
        Assert.Equal("GET /bootstrap/uplink HTTP/1.1", await server.Served);
    }

    [Fact]
    public async Task BootstrapRefusesABlankUrl()
    {
        // A whitespace-only URL throws ArgumentException before any request is made.
        await Assert.ThrowsAsync<ArgumentException>(() => Bootstrap("  "));
    }

    /// <summary>
    /// A non-success status puts the status name and body in the message. A body missing
    /// TcpEndpoint fails as invalid JSON, while a blank TcpEndpoint or empty Token fails the later
    /// field check.
    /// </summary>
    [Theory]
    [InlineData(503, "busy", "Bootstrap endpoint returned ServiceUnavailable: busy")]
    [InlineData(200, "{not json", "invalid JSON")]
    [InlineData(200, "null", "deserialization returned null")]
    [InlineData(200, """{"PublicHost":"h","Token":"tok","Ttl":1}""", "invalid JSON")]
    [InlineData(200, """{"TcpEndpoint":" ","PublicHost":"h","Token":"tok","Ttl":1}""", "missing TcpEndpoint")]
    [InlineData(200, """{"TcpEndpoint":"edge:1","PublicHost":"h","Token":"","Ttl":1}""", "missing Token")]
    public async Task BootstrapFailuresBecomeInvalidOperation(int status, string body, string message)
    {
        using var server = new OneShotServer(status, body);

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Bootstrap(server.BaseUrl + "/bootstrap/uplink"));
        Assert.Contains(message, ex.Message);
    }

    [Fact]
    public async Task BootstrapTimeoutBecomesInvalidOperation()
    {
        // The server waits ten seconds and the client gives up after 300 ms.
        using var server = new OneShotServer(200, Uplink, delay: TimeSpan.FromSeconds(10));

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(
            () => Bootstrap(server.BaseUrl + "/bootstrap/uplink", TimeSpan.FromMilliseconds(300)));
        Assert.Contains("timed out", ex.Message);
        // The HttpClient timeout's TaskCanceledException is kept as the inner exception.
        Assert.IsType<TaskCanceledException>(ex.InnerException);
    }

    [Fact]
    public async Task HealthCheckSendsHeadToTheWellKnownPath()
    {
        using var server = new OneShotServer(200);
        using var client = new HealthCheckClient();

        var result = await client.CheckHealthAsync(server.BaseUrl + "/");

        Assert.True(result.IsHealthy);
        // Whatever the base URL, the client sends HEAD to the health path, and a trailing slash
        // does not double it.
        Assert.Equal("HEAD /.well-known/xtunnel/http/health HTTP/1.1", await server.Served);
    }

    /// <summary>
    /// 200 and 204 count as healthy, and 409 is split brain. A 409 without the tunnel headers
    /// reports "unknown" for both error type and owner. Any other status, 202 included, is
    /// unhealthy with "HTTP" and the code as the message.
    /// </summary>
    [Theory]
    [InlineData(204, "", HealthCheckStatus.Healthy, null, null, null)]
    [InlineData(409, "X-Tunnel-Error: session_moved\r\nX-Tunnel-Owner: entry-2\r\n", HealthCheckStatus.SplitBrain, "session_moved", "entry-2", null)]
    [InlineData(409, "", HealthCheckStatus.SplitBrain, "unknown", "unknown", null)]
    [InlineData(503, "", HealthCheckStatus.Unhealthy, null, null, "HTTP 503")]
    [InlineData(202, "", HealthCheckStatus.Unhealthy, null, null, "HTTP 202")]
    public async Task HealthCheckClassifiesTheStatus(int status, string headers, HealthCheckStatus expected, string? error, string? owner, string? message)
    {
        using var server = new OneShotServer(status, headers: headers);
        using var client = new HealthCheckClient();

        var result = await client.CheckHealthAsync(server.BaseUrl);

        Assert.Equal((expected, error, owner, message), (result.Status, result.ErrorType, result.OwnerEntryId, result.ErrorMessage));
        Assert.Equal(expected == HealthCheckStatus.SplitBrain, result.IsSplitBrain);
    }

    [Fact]
    public async Task HealthCheckWithNothingListeningIsUnhealthyAndNeedsAUrl()
    {
        using var client = new HealthCheckClient(TimeSpan.FromSeconds(5));

        var result = await client.CheckHealthAsync(FreePort());

        Assert.Equal(HealthCheckStatus.Unhealthy, result.Status);
        Assert.StartsWith("HTTP error:", result.ErrorMessage);
        // Null and empty URLs throw. A whitespace URL returns an unhealthy result instead.
        await Assert.ThrowsAsync<ArgumentNullException>(() => client.CheckHealthAsync(null!));
        await Assert.ThrowsAsync<ArgumentNullException>(() => client.CheckHealthAsync(""));
        Assert.Equal(HealthCheckStatus.Unhealthy, (await client.CheckHealthAsync(" ")).Status);
    }

    [Fact]
    public void PayloadReaderReadsStreamMetadata()
    {
        var reader = new ProxyEntryPayloadReader();

        var dto = reader.ReadStreamMetadata(Encoding.UTF8.GetBytes(
            """{"Protocol":"Http","Capabilities":["Gzip"],"Kind":2,"Method":"GET","PathAndQuery":"/a?b=1","Host":"u1.tunnel.example"}"""));

        // Kind 2 reads as WebSocket. An empty payload, a null array or JSON null all give null.
        Assert.Equal(("Http", StreamKind.WebSocket, "GET", "/a?b=1", "u1.tunnel.example"), (dto!.Protocol, dto.Kind, dto.Method, dto.PathAndQuery, dto.Host));
        Assert.Equal(["Gzip"], dto.Capabilities);
        Assert.Null(reader.ReadStreamMetadata([]));
        Assert.Null(reader.ReadStreamMetadata(null!));
        Assert.Null(reader.ReadStreamMetadata("null"u8.ToArray()));
    }

    [Fact]
    public void PayloadReaderReportsMalformedPayloadWithItsText()
    {
        var ex = Assert.Throws<InvalidOperationException>(() => new ProxyEntryPayloadReader().ReadStreamMetadata("{\"Protocol\":"u8.ToArray()));

        // The malformed payload text is put in the exception message.
        Assert.Contains("Payload: {\"Protocol\":", ex.Message);
    }

    [Fact]
    public void MapperConvertsBetweenDtoAndModel()
    {
        var dto = new TunnelStreamMetadataDto
        {
            Version = 3, Protocol = "grpc", Capabilities = ["gzip", "Chunked", "bogus", "Gzip"], Kind = StreamKind.Tcp,
            Method = "POST", PathAndQuery = "/x", Host = "h.example", TraceId = "t1", HardwareThumbprint = "hw"
        };

        // The protocol is parsed without regard to case, and unknown capabilities are dropped. The
        // duplicate Gzip merges into one flag.
        var model = dto.ToInfrastructure();

        Assert.Equal(new TunnelStreamMetadata
        {
            Version = 3, Protocol = StreamProtocol.Grpc, Capabilities = StreamCapabilities.Gzip | StreamCapabilities.Chunked,
            Kind = StreamKind.Tcp, Method = "POST", PathAndQuery = "/x", Host = "h.example", TraceId = "t1", HardwareThumbprint = "hw"
        }, model);
        // An unknown protocol maps to the enum's zero value.
        Assert.Equal((StreamProtocol)0, (dto with { Protocol = "smtp" }).ToInfrastructure().Protocol);

        var back = model.ToDto();
        Assert.Equal("Grpc", back.Protocol);
        // The way back writes enum names, one per set flag, in the order shown. Every other field
        // round-trips unchanged.
        Assert.Equal(["Chunked", "Gzip"], back.Capabilities);
        Assert.Equal(dto with { Protocol = "Grpc", Capabilities = back.Capabilities }, back);
        // No capabilities gives an empty list, and null inputs to either mapper throw.
        Assert.Empty((model with { Capabilities = StreamCapabilities.None }).ToDto().Capabilities);
        Assert.Throws<ArgumentNullException>(() => ((TunnelStreamMetadataDto)null!).ToInfrastructure());
        Assert.Throws<ArgumentNullException>(() => ((TunnelStreamMetadata)null!).ToDto());
    }
}
