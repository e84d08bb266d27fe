using System.ComponentModel.DataAnnotations;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Admin;

/// <summary>
/// Admin operator request to force-close one or more active tunnel sessions.
/// Either <see cref="SessionIds"/> or <see cref="HardwareThumbprints"/> (or both)
/// can be supplied.
/// </summary>
public sealed class ForceCloseSessionsRequest
{
    /// <summary>
    /// This limit is declared here, but the request type itself does not enforce it.
    /// </summary>
    public const int MaxSessionsPerCall = 100;

    /// <summary>Specific session IDs to force-close.</summary>
    public List<Guid>? SessionIds { get; init; }

    /// <summary>Hardware thumbprints whose active sessions should be force-closed.</summary>
    public List<string>? HardwareThumbprints { get; init; }

    /// <summary>Optional operator reason.</summary>
    public string? Reason { get; init; }
}

/// <summary>
/// Result entry for a single force-close target.
/// </summary>
public sealed class ForceCloseSessionResult
{
    /// <summary>The session id or hardware thumbprint that was targeted.</summary>
    public required string Identifier { get; init; }

    /// <summary>Outcome of the close attempt.</summary>
    public required ForceCloseStatus Status { get; init; }

    /// <summary>Optional human-readable detail.</summary>
    public string? Detail { get; init; }
}

/// <summary>
/// The per-status counts summarise Results. TotalRequested can cover both session ids and
/// thumbprints from the same request.
/// </summary>
public sealed class ForceCloseSessionsResponse
{
    public required int TotalRequested { get; init; }
    public required int ClosedCount { get; init; }
    public required int NotFoundCount { get; init; }
    public required int AlreadyClosedCount { get; init; }
    public required int FailedCount { get; init; }
    public required IReadOnlyList<ForceCloseSessionResult> Results { get; init; }
}
