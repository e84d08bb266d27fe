using Brarotec.ProxyEntry.Infrastructure.Contracts;

namespace Brarotec.ProxyEntry.Client;

/// <summary>
/// Client for bootstrap endpoint.
/// Calls GET /bootstrap/uplink and retrieves ProxyEntry endpoint + session token.
/// </summary>
public interface IBootstrapClient
{
    /// <summary>
    /// Call bootstrap endpoint to get ProxyEntry endpoint and session token.
    /// </summary>
    /// <param name="bootstrapUrl">Full URL to bootstrap endpoint (e.g., "https://entry1.example.com/bootstrap/uplink").</param>
    /// <param name="sessionId">UplinkSession ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Bootstrap response with ProxyEntry endpoint and token.</returns>
    /// <exception cref="HttpRequestException">Thrown if bootstrap request fails.</exception>
    /// <exception cref="InvalidOperationException">Thrown if bootstrap response is invalid.</exception>
    Task<BootstrapResponse> GetUplinkEndpointAsync(
        string bootstrapUrl,
        Guid sessionId,
        CancellationToken cancellationToken);
}
