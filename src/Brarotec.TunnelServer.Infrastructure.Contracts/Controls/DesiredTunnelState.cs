using System.ComponentModel.DataAnnotations;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

/// <summary>
/// Cabinet-pushed desired state for a single tunnel under a license.
/// </summary>
public sealed class DesiredTunnelState
{
    /// <summary>Stable tunnel identifier.</summary>
    public Guid TunnelId { get; init; }

    /// <summary>Desired tunnel state: "running" or "stopped". Vocabulary: <see cref="ControlVocabulary.DesiredStates"/>.</summary>
    [Required]
    public required string DesiredState { get; init; }

    /// <summary>When the desired tunnel state was last changed.</summary>
    public DateTimeOffset? DesiredStateChangedAt { get; init; }
}
