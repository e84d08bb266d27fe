using System.ComponentModel.DataAnnotations;
using Brarotec.TunnelServer.Infrastructure.Contracts.AntiAbuse;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Admin;

/// <summary>Public response shape for a port-quarantine row.</summary>
public sealed class PortQuarantineDto
{
    /// <summary>
    /// Nothing in this type validates the port range.
    /// </summary>
    public required int Port { get; init; }
    public required QuarantineReason Reason { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    /// <summary>
    /// Null matches a reason with no duration, such as PermanentRetire under QuarantineDurations.
    /// </summary>
    public DateTimeOffset? ExpiresAt { get; init; }
    public Guid? OriginalLicenseId { get; init; }
    public string? OriginalHardwareThumbprint { get; init; }
    public string? IocSource { get; init; }
    public string? MalwareFamily { get; init; }
    public string? Notes { get; init; }
    public required string CreatedBy { get; init; }
}

/// <summary>Admin body for creating a port-quarantine entry.</summary>
public sealed class CreatePortQuarantineRequest
{
    /// <summary>
    /// [Required] on a non-nullable int or enum always passes, so a missing value binds as 0 or the
    /// default enum member. Passing QuarantineReason.None on to GetDuration throws.
    /// </summary>
    [Required]
    public required int Port { get; init; }

    [Required]
    public required QuarantineReason Reason { get; init; }

    public Guid? OriginalLicenseId { get; init; }

    /// <summary>Hardware thumbprint of the original holder, if known.</summary>
    public string? OriginalHardwareThumbprint { get; init; }

    /// <summary>Self-identifying IOC source, e.g. "virustotal:abc123…" or "internal-abuse:2026Q3".</summary>
    public string? IocSource { get; init; }

    /// <summary>Malware family name, e.g. "Cobalt Strike".</summary>
    public string? MalwareFamily { get; init; }

    /// <summary>Free-form context. Don't include customer PII.</summary>
    public string? Notes { get; init; }
}

/// <summary>Admin body for the release endpoint (optional free-text reason for audit).</summary>
public sealed class ReleasePortQuarantineRequest
{
    /// <summary>
    /// Optional; a null reason still allows the release.
    /// </summary>
    public string? Reason { get; init; }
}

/// <summary>Wrapper for GET /maintenance/port-quarantines.</summary>
public sealed class ListPortQuarantinesResponse
{
    /// <summary>
    /// Always present; an empty result is an empty list, not null.
    /// </summary>
    public required IReadOnlyList<PortQuarantineDto> Items { get; init; }
}

/// <summary>Body for POST /admin/maintenance/aliases/{id}/set-primary.</summary>
public sealed class SetAliasPrimaryRequest
{
    /// <summary>
    /// The server-side <c>LicenseId</c> of the primary row we expect to flip.
    /// Optimistic-concurrency anchor that defends against an admin's UI showing a
    /// stale Primary ID after a concurrent flip from another admin tool.
    /// </summary>
    public Guid ExpectedLicenseId { get; init; }
}
