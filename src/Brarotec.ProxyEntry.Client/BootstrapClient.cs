/*
 * Fetches, over a plain HTTP GET to the given URL, the TCP endpoint and token for an uplink, and
 * checks both before returning the parsed response. Transport errors, non-success statuses,
 * malformed JSON and TaskCanceledException are logged and rethrown as InvalidOperationException,
 * with the original exception kept as the inner exception. Missing fields also throw
 * InvalidOperationException, but directly. The HttpClient is supplied by the caller and reused for
 * every call.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Brarotec.ProxyEntry.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts;
using BootstrapResponse = Brarotec.ProxyEntry.Infrastructure.Contracts.BootstrapResponse;

namespace Brarotec.ProxyEntry.Client;

/// <summary>
/// Client for bootstrap endpoint.
/// Calls GET /bootstrap/uplink and retrieves ProxyEntry endpoint + session token.
/// </summary>
public sealed class BootstrapClient : IBootstrapClient
{
    /// <summary>
    /// The client is injected, and this class neither creates nor disposes it.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<BootstrapClient> _logger;

    public BootstrapClient(HttpClient httpClient, ILogger<BootstrapClient> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Call bootstrap endpoint to get ProxyEntry endpoint and session token.
    /// </summary>
    /// <param name="bootstrapUrl">Full URL to bootstrap endpoint (e.g., "https://entry1.example.com/bootstrap/uplink").</param>
    /// <param name="sessionId">UplinkSession ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Bootstrap response with ProxyEntry endpoint and token.</returns>
    /// <exception cref="HttpRequestException">Thrown if bootstrap request fails.</exception>
    /// <exception cref="InvalidOperationException">Thrown if bootstrap response is invalid.</exception>
    public async Task<BootstrapResponse> GetUplinkEndpointAsync(
        string bootstrapUrl,
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        // Whitespace-only URLs are rejected before the try block, so this ArgumentException
        // reaches the caller unwrapped.
        if (string.IsNullOrWhiteSpace(bootstrapUrl))
        {
            throw new ArgumentException("Bootstrap URL cannot be null or empty", nameof(bootstrapUrl));
        }

        try
        {
            _logger.LogDebug(
                "Calling bootstrap endpoint: {BootstrapUrl}, SessionId: {SessionId}",
                bootstrapUrl,
                sessionId);

            // The bootstrap endpoint is a plain HTTP GET; no WebSocket upgrade is needed here.
            using var response = await _httpClient.GetAsync(bootstrapUrl, cancellationToken);

            _logger.LogDebug(
                "Bootstrap response status: {StatusCode}",
                response.StatusCode);

            // On a non-success status, the body is read as text so the server's error detail
            // appears in both the log and the exception message.
            if (!response.IsSuccessStatusCode)
            {
                var errorBody = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError(
                    "Bootstrap endpoint returned {StatusCode}: {ErrorBody}",
                    response.StatusCode,
                    errorBody);

                // The HttpRequestException handler below catches this throw, so callers see it
                // wrapped in an InvalidOperationException.
                throw new HttpRequestException(
                    $"Bootstrap endpoint returned {response.StatusCode}: {errorBody}");
            }

            // The body is buffered fully as bytes and deserialized with the shared
            // JsonOptions.Default. A JSON literal null yields a null object, which is handled
            // next.
            var rawResponseBytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);

            // Deserialize bootstrap response
            var bootstrapResponse = System.Text.Json.JsonSerializer.Deserialize<BootstrapResponse>(
                rawResponseBytes,
                JsonOptions.Default);

            if (bootstrapResponse is null)
            {
                throw new InvalidOperationException("Bootstrap response deserialization returned null");
            }

            // TcpEndpoint and Token are both required, while Ttl is only logged and never checked.
            // These InvalidOperationExceptions are not caught below and propagate as they are.
            if (string.IsNullOrWhiteSpace(bootstrapResponse.TcpEndpoint))
            {
                throw new InvalidOperationException("Bootstrap response missing TcpEndpoint");
            }

            if (string.IsNullOrWhiteSpace(bootstrapResponse.Token))
            {
                throw new InvalidOperationException("Bootstrap response missing Token");
            }

            _logger.LogDebug(
                "Received ProxyEntry endpoint: {TcpEndpoint}, TTL: {Ttl}s",
                bootstrapResponse.TcpEndpoint,
                bootstrapResponse.Ttl);

            return bootstrapResponse;
        }
        catch (HttpRequestException ex)
        {
            // This handler covers transport failures from GetAsync as well as the non-success
            // status thrown above.
            _logger.LogError(ex, "HTTP request to bootstrap endpoint failed");
            throw new InvalidOperationException(
                $"Failed to call bootstrap endpoint at {bootstrapUrl}. " +
                $"Ensure HAProxy is accessible and bootstrap endpoint is configured. " +
                $"Error: {ex.Message}",
                ex);
        }
        catch (System.Text.Json.JsonException ex)
        {
            // Malformed JSON, or JSON whose values do not fit the BootstrapResponse types, lands
            // here.
            _logger.LogError(ex, "Bootstrap endpoint returned invalid JSON");
            throw new InvalidOperationException(
                "Bootstrap endpoint returned invalid JSON. " +
                $"Server may be misconfigured or using incompatible version. " +
                $"Error: {ex.Message}",
                ex);
        }
        catch (TaskCanceledException ex)
        {
            // An expired HttpClient Timeout and cancellation through cancellationToken both
            // surface as TaskCanceledException, so both are reported with this timeout message.
            _logger.LogError(ex, "Bootstrap request timed out");
            throw new InvalidOperationException(
                "Bootstrap request timed out. " +
                "Check network connectivity and HAProxy availability.",
                ex);
        }
    }
}
