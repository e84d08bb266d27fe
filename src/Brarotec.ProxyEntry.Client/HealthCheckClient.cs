using Microsoft.Extensions.Logging;

namespace Brarotec.ProxyEntry.Client;

/// <summary>
/// Result of a health check operation with detailed status information.
/// </summary>
public sealed class HealthCheckResult
{
    /// <summary>
    /// The health check status: Healthy, SplitBrain, or Unhealthy.
    /// </summary>
    public HealthCheckStatus Status { get; init; }

    /// <summary>
    /// Error type when status is SplitBrain (e.g., "session_moved").
    /// Null for other statuses.
    /// </summary>
    public string? ErrorType { get; init; }

    /// <summary>
    /// OwnerEntryId when status is SplitBrain.
    /// Null for other statuses.
    /// </summary>
    public string? OwnerEntryId { get; init; }

    /// <summary>
    /// Error message for Unhealthy status.
    /// Null for other statuses.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Returns true if status is Healthy.
    /// </summary>
    public bool IsHealthy => Status == HealthCheckStatus.Healthy;

    /// <summary>
    /// Returns true if status is SplitBrain.
    /// </summary>
    public bool IsSplitBrain => Status == HealthCheckStatus.SplitBrain;

    private HealthCheckResult(
        HealthCheckStatus status,
        string? errorType = null,
        string? ownerEntryId = null,
        string? errorMessage = null)
    {
        Status = status;
        ErrorType = errorType;
        OwnerEntryId = ownerEntryId;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// Creates a healthy result.
    /// </summary>
    public static HealthCheckResult Healthy() => new(HealthCheckStatus.Healthy);

    /// <summary>
    /// Creates a split-brain result.
    /// </summary>
    public static HealthCheckResult SplitBrain(string errorType, string ownerEntryId) =>
        new(HealthCheckStatus.SplitBrain, errorType, ownerEntryId);

    /// <summary>
    /// Creates an unhealthy result.
    /// </summary>
    public static HealthCheckResult Unhealthy(string errorMessage) =>
        new(HealthCheckStatus.Unhealthy, errorMessage: errorMessage);
}

/// <summary>
/// Client for HTTP-based health checks of the tunnel endpoint.
/// Checks the .well-known/xtunnel/http/health path to detect tunnel liveness
/// and split-brain conditions.
/// </summary>
public sealed class HealthCheckClient : IDisposable
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<HealthCheckClient>? _logger;

    public HealthCheckClient(
        TimeSpan? timeout = null,
        ILogger<HealthCheckClient>? logger = null)
    {
        _logger = logger;
        // Each instance owns its own HttpClient with a default 5-second timeout, and Dispose
        // releases it.
        _httpClient = new HttpClient
        {
            Timeout = timeout ?? TimeSpan.FromSeconds(5)
        };
    }

    /// <summary>
    /// Executes an HTTP HEAD request to check tunnel health using .well-known endpoint.
    /// Uses .well-known/xtunnel/http/health path to avoid collision with potential backend /health endpoints.
    /// Distinguishes between split-brain (409 Conflict with split-brain headers) and other failures.
    /// </summary>
    /// <param name="publicUrl">Public URL of the tunnel</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Detailed health check result with status information</returns>
    public async Task<HealthCheckResult> CheckHealthAsync(
        string publicUrl,
        CancellationToken cancellationToken = default)
    {
        // Only null and empty are rejected, and both throw ArgumentNullException; a whitespace URL
        // goes on and fails inside the try as an Unhealthy result.
        if (string.IsNullOrEmpty(publicUrl))
        {
            throw new ArgumentNullException(nameof(publicUrl));
        }

        var healthUrl = publicUrl.TrimEnd('/') + "/.well-known/xtunnel/http/health";

        try
        {
            // Use HEAD to minimize overhead - we only need status code and headers
            using var request = new HttpRequestMessage(HttpMethod.Head, healthUrl);
            using var response = await _httpClient.SendAsync(request, cancellationToken);

            // Both 200 and 204 count as healthy; any other 2xx falls through to Unhealthy.
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent ||
                response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                _logger?.LogDebug("Health check OK for {HealthUrl}", healthUrl);
                return HealthCheckResult.Healthy();
            }

            // Check for split-brain detection (409 Conflict with specific headers)
            if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
            {
                // A 409 always counts as SplitBrain, even when the headers are absent; in that
                // case both fields become "unknown".
                var errorType = GetHeaderValue(response, "X-Tunnel-Error");
                var ownerEntryId = GetHeaderValue(response, "X-Tunnel-Owner");

                _logger?.LogWarning(
                    "Split-brain detected: ErrorType={ErrorType}, OwnerEntryId={OwnerEntryId}",
                    errorType, ownerEntryId);

                return HealthCheckResult.SplitBrain(
                    errorType: errorType,
                    ownerEntryId: ownerEntryId);
            }

            // Other failure (5xx or any non-successful status)
            _logger?.LogWarning(
                "Health check failed: StatusCode={StatusCode}, Url={HealthUrl}",
                response.StatusCode, healthUrl);

            // The message holds only the numeric status, e.g. "HTTP 503".
            return HealthCheckResult.Unhealthy($"HTTP {(int)response.StatusCode}");
        }
        catch (HttpRequestException ex)
        {
            _logger?.LogWarning(ex, "Health check HTTP error for {HealthUrl}", healthUrl);
            return HealthCheckResult.Unhealthy($"HTTP error: {ex.Message}");
        }
        catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Timeout
            _logger?.LogWarning("Health check timeout for {HealthUrl}", healthUrl);
            return HealthCheckResult.Unhealthy($"Timeout: {ex.Message}");
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            _logger?.LogError(ex, "Health check unexpected error for {HealthUrl}", healthUrl);
            return HealthCheckResult.Unhealthy($"Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Gets the value of a header from the response, returning "unknown" if not found.
    /// </summary>
    private static string GetHeaderValue(HttpResponseMessage response, string headerName)
    {
        if (response.Headers.TryGetValues(headerName, out var values))
        {
            // When the header is present but has no values, "unknown" is returned as well, so
            // SplitBrain results never carry null.
            return values.FirstOrDefault() ?? "unknown";
        }
        return "unknown";
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
    }
}
