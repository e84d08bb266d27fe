namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>Stable quarantine reason vocabulary shared by server runtime and account APIs.</summary>
public enum AdmissionReasonCode
{
    /// <summary>
    /// None is 0, so an unset or default value reads as no admission reason.
    /// </summary>
    None = 0,
    TierInsufficient = 1,
    LicenseBoundToOtherDevice = 2,
    MaxDevicesExceeded = 3,
    LicenseExpired = 4,
    LicenseDeleted = 5,
}
