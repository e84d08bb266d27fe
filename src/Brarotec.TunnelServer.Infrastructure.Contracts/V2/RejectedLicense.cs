namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// Represents a license that was rejected during negotiation.
/// </summary>
public sealed class RejectedLicense
{
    /// <summary>
    /// License key string.
    /// </summary>
    public required string LicenseKey { get; init; }

    /// <summary>
    /// License tier name.
    /// </summary>
    public required string Tier { get; init; }

    /// <summary>
    /// Endpoint name where license was configured.
    /// </summary>
    public required string Endpoint { get; init; }

    /// <summary>
    /// Reason why this license was rejected.
    /// </summary>
    public required LicenseUnavailabilityReason Reason { get; init; }

    /// <summary>
    /// Human-readable reason message.
    /// </summary>
    public required string ReasonMessage { get; init; }
}
