namespace Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

/// <summary>
/// Error payload carried by an error stream frame.
/// </summary>
public sealed class StreamErrorPayload
{
    /// <summary>
    /// Error code describing the stream failure.
    /// </summary>
    public required StreamErrorCode ErrorCode { get; init; }

    /// <summary>
    /// Optional human-readable error description.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Optional additional error details.
    /// </summary>
    public Dictionary<string, string>? Details { get; init; }
}
