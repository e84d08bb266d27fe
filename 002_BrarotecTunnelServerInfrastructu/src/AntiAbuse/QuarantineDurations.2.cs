using System.ComponentModel.DataAnnotations;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.AntiAbuse;

/// <summary>
/// Duration and severity mapping for quarantine reasons.
/// </summary>
public static class QuarantineDurations
{
    /// <summary>
    /// Returns the duration for the given reason, or <c>null</c> for
    /// <see cref="QuarantineReason.PermanentRetire"/>, which is indefinite by design.
    /// <see cref="QuarantineReason.None"/> is not allowed here — callers must NEVER
    /// create a record with that reason.
    /// </summary>
    public static TimeSpan? GetDuration(QuarantineReason reason) => reason switch
    {
        QuarantineReason.LicenseExpired => TimeSpan.FromDays(30),
        QuarantineReason.LicenseDeleted => TimeSpan.FromDays(30),
        QuarantineReason.BehavioralAbuse => TimeSpan.FromDays(90),
        QuarantineReason.AbuseComplaint => TimeSpan.FromDays(180),
        QuarantineReason.ThreatIntelMatch => TimeSpan.FromDays(180),
        QuarantineReason.MalwareConfirmed => TimeSpan.FromDays(365),
        QuarantineReason.PermanentRetire => null,
        QuarantineReason.None => throw new ArgumentException("QuarantineReason.None is a sentinel — never persisted as a real reason", nameof(reason)),
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown QuarantineReason — extend GetDuration when adding new values"),
    };

    /// <summary>
    /// Returns a numeric severity score (higher = harsher).
    /// </summary>
    public static int GetSeverity(QuarantineReason reason) => reason switch
    {
        QuarantineReason.None => 0,
        QuarantineReason.LicenseExpired => 1,
        QuarantineReason.LicenseDeleted => 1,
        QuarantineReason.BehavioralAbuse => 2,
        QuarantineReason.AbuseComplaint => 3,
        QuarantineReason.ThreatIntelMatch => 3,
        QuarantineReason.MalwareConfirmed => 4,
        QuarantineReason.PermanentRetire => 5,
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown QuarantineReason — extend GetSeverity when adding new values"),
    };
}
