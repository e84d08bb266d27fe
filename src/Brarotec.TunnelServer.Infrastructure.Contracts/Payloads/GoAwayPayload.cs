namespace Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

/// <summary>
/// GOAWAY frame payload.
/// Signals that the server is shutting down or rebalancing load.
/// Clients should stop accepting new streams and close the connection.
/// </summary>
public sealed class GoAwayPayload
{
    /// <summary>
    /// Last stream successfully received.
    /// </summary>
    public required Guid LastStreamId { get; init; }

    /// <summary>
    /// Reason for the shutdown.
    /// </summary>
    public required StreamErrorCode ErrorCode { get; init; }

    /// <summary>
    /// Optional debug message (e.g. "Maintenance restart", "Load balancing").
    /// </summary>
    public string? DebugData { get; init; }

    /// <summary>Recognised <see cref="AdmissionReasonCode"/> value when ErrorCode is TUNNEL_REJECTED; null for other error codes.</summary>
    public AdmissionReasonCode? ReasonCode { get; init; }

    /// <summary>Absolute URL the client should redirect to when ReasonCode is PROTOCOL_VERSION_OUTDATED; null otherwise.</summary>
    public string? UpgradeUrl { get; init; }
}
