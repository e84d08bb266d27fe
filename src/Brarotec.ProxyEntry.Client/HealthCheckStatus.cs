namespace Brarotec.ProxyEntry.Client;

/// <summary>
/// Health check status enum from HealthCheckResult.
/// </summary>
public enum HealthCheckStatus
{
    /// <summary>
    /// Health check passed - tunnel is reachable and healthy.
    /// </summary>
    Healthy,

    /// <summary>
    /// Split-brain detected - session is owned by another ProxyEntry.
    /// </summary>
    SplitBrain,

    /// <summary>
    /// Health check failed - tunnel is unreachable or unhealthy.
    /// </summary>
    Unhealthy
}
