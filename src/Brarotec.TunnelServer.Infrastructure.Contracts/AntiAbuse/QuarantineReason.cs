namespace Brarotec.TunnelServer.Infrastructure.Contracts.AntiAbuse;

/// <summary>
/// Identifies why a tunnel was quarantined by <c>IAntiAbuseQuarantineService</c>. The reason
/// is single per tunnel today (a tunnel is either in LicenseExpired or BehavioralAbuse, never
/// both at once); future variants such as ThreatIntelMismatch can extend the enum without
/// breaking persisted history.
/// </summary>
public enum QuarantineReason
{
    /// <summary>No quarantine reason; the tunnel is Active.</summary>
    None = 0,

    /// <summary>
    /// Account's v2 RuntimeEntitlement Max Devices 已满员且本设备不在新语义允许集合里；本隧道随之被隔离。
    /// 历史标签仍沿用 LicenseExpired（PoolEnforcementWorker.ProcessLicenseAsync 写入路径）。
    /// </summary>
    LicenseExpired = 1,

    /// <summary>
    /// The host license was deleted (explicitly disabled) while the tunnel was still active. 历史
    /// 标签仍沿用 BannedUser（运行时清退路径）。
    /// </summary>
    LicenseDeleted = 2,

    /// <summary>
    /// Behavioral abuse: tunnel exceeded the daily session threshold and was escalated by the
    /// anti-abuse monitor. Distinguishes itself from admin-driven license termination.
    /// </summary>
    BehavioralAbuse = 3,

    /// <summary>
    /// External abuse signal, such as a provider/service witness complaint or future live response.
    /// </summary>
    AbuseComplaint = 4,

    /// <summary>
    /// Verified malware campaign or known malicious host, for example a certificate thumbprint match.
    /// </summary>
    ThreatIntelMatch = 5,

    /// <summary>
    /// Confirmed malware that must be actively drained from long-lived tunnel states.
    /// </summary>
    MalwareConfirmed = 6,

    /// <summary>
    /// An audited manual action or external witness attributes the machine/tunnel to persistent
    /// malicious reuse. The server must drain clients immediately instead of only blocking new
    /// tunnel creation. Reset generations no longer create a fresh protected identity.
    /// </summary>
    PermanentRetire = 7,
}
