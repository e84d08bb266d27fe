using System;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.AntiAbuse;

/// <summary>
/// Default suppression durations per <see cref="QuarantineReason"/> (spec §3.6).
/// </summary>
/// <remarks>
/// Both client and server share this table so the server side can compute
/// <c>expires_at</c> on insert and the client side can validate before send.
/// Drift between the two would be a server-visible bug (e.g. client sends
/// 30d LICENSE_EXPIRED but server has different policy), so the canonical
/// numbers live here.
/// </remarks>
public static class QuarantineDurations
{
    /// <summary>
    /// TTL for a given suppression reason. <c>null</c> means "no expiry —
    /// stays until an operator or automated job removes it".
    /// </summary>
    public static TimeSpan? GetDuration(QuarantineReason reason) => reason switch
    {
        QuarantineReason.LicenseExpired    => TimeSpan.FromDays(30),
        QuarantineReason.LicenseDeleted    => TimeSpan.FromDays(30),
        QuarantineReason.BehavioralAbuse   => TimeSpan.FromDays(90),
        QuarantineReason.AbuseComplaint    => TimeSpan.FromDays(180),
        QuarantineReason.ThreatIntelMatch  => TimeSpan.FromDays(180),
        QuarantineReason.MalwareConfirmed  => TimeSpan.FromDays(365),
        QuarantineReason.PermanentRetire   => null,
        QuarantineReason.None              => throw new ArgumentException(
                                                "QuarantineReason.None is a sentinel — never persisted as a real reason", nameof(reason)),
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown QuarantineReason — extend GetDuration when adding new values"),
    };

    /// <summary>
    /// Severity rank used by the server when multiple suppressions for the
    /// same license collide (e.g. LICENSE_EXPIRED then later MALWARE_CONFIRMED
    /// for the same subject — the higher-severity one wins the reason
    /// attribution).
    /// </summary>
    public static int GetSeverity(QuarantineReason reason) => reason switch
    {
        QuarantineReason.None             => 0,
        QuarantineReason.LicenseExpired   => 1,
        QuarantineReason.LicenseDeleted   => 1,
        QuarantineReason.BehavioralAbuse  => 2,
        QuarantineReason.AbuseComplaint   => 3,
        QuarantineReason.ThreatIntelMatch => 3,
        QuarantineReason.MalwareConfirmed => 4,
        QuarantineReason.PermanentRetire  => 5,
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown QuarantineReason — extend GetSeverity when adding new values"),
    };
}
