using System.ComponentModel.DataAnnotations;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Admin;

/// <summary>
/// Admin operator request to bulk-unbind free-tier HWID ghost licenses
/// that share a hardware-prefix group with a Tier-1 (Lifetime/Monthly/Yearly/Family)
/// license.
/// </summary>
public sealed class DedupHwidBindingsRequest
{
    /// <summary>
    /// When <c>false</c> (default), runs in dry-run mode: returns the proposed
    /// batch, writes nothing. Set to <c>true</c> to actually unbind.
    /// </summary>
    public bool Commit { get; init; }

    /// <summary>
    /// Optional cap on the number of hardware groups processed per call.
    /// Null = process every qualifying group in one call.
    /// </summary>
    public int? MaxHardwareGroups { get; init; }
}

/// <summary>
/// Result of a dedup pass. The same response shape is returned for both
/// dry-run and commit; the <see cref="Committed"/> flag distinguishes them.
/// </summary>
public sealed class DedupHwidBindingsResponse
{
    /// <summary>True only when this call actually wrote unbind updates.</summary>
    public required bool Committed { get; init; }

    /// <summary>
    /// Number of hardware groups found with both a Tier-1 license and
    /// ≥1 free license. Independent of any limit applied by the request.
    /// </summary>
    public required int HardwareGroupsTotal { get; init; }

    /// <summary>
    /// Hardware groups actually inspected by this call. Equal to
    /// <see cref="HardwareGroupsTotal"/> unless the request set
    /// <see cref="DedupHwidBindingsRequest.MaxHardwareGroups"/> below the total.
    /// </summary>
    public required int HardwareGroupsTargeted { get; init; }

    /// <summary>Total free licenses unbound across all targeted groups.</summary>
    public required int FreeBindingsUnbound { get; init; }

    /// <summary>One entry per targeted hardware group.</summary>
    public required IReadOnlyList<DedupHwidGroupSummary> Groups { get; init; }
}

/// <summary>
/// Per-group dedup outcome.
/// </summary>
public sealed class DedupHwidGroupSummary
{
    /// <summary>Hardware-id prefix this group was deduped against.</summary>
    public required string HardwarePrefix { get; init; }

    /// <summary>Friendly type of the kept (Tier-1) license ("Lifetime", "Monthly", "Yearly", "Family").</summary>
    public required string KeptTier { get; init; }

    /// <summary>License IDs of the free ghosts that were (or would be) unbound.</summary>
    public required IReadOnlyList<Guid> UnboundFreeLicenseIds { get; init; }
}
