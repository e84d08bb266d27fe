using System.ComponentModel.DataAnnotations;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

/// <summary>
/// Represents an authentication error response during an uplink authentication handshake.
/// </summary>
public sealed class UplinkAuthErrorPayload
{
    /// <summary>
    /// Machine-readable error code identifying the failure type.
    /// </summary>
    [Required]
    public required UplinkAuthErrorCode ErrorCode { get; init; }

    /// <summary>
    /// Human-readable description of the authentication failure.
    /// </summary>
    [Required]
    public required string ErrorMessage { get; init; }

    /// <summary>
    /// Indicates whether the authentication attempt may succeed if retried (e.g. after a network issue).
    /// </summary>
    public bool IsRetryable { get; init; }
}
