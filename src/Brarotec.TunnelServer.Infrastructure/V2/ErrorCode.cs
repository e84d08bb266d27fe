/*
 * Error codes are set explicitly and grouped by thousands, from license codes in the 1000s to
 * system codes in the 5000s, so reordering members never changes a value. The thousands digit
 * alone gives the group: 4002 divided by 1000 is 4, the limit range.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// 错误码
/// </summary>
public enum ErrorCode
{
    // 许可证相关错误 (1000-1999)
    NoLicensesFound = 1000,
    AllLicensesExpired = 1001,
    AllLicensesUnpaid = 1002,
    AllLicensesInactive = 1003,
    ProtocolNotSupported = 1004,
    AllLicensesBusy = 1005,
    NoReservedTcpPort = 1006,
    LicenseBoundToAnotherHardware = 1007,

    // 认证授权相关错误 (2000-2999)
    HardwareNotRegistered = 2000,
    InvalidThumbprint = 2001,
    InvalidLicenseKey = 2002,
    InvalidToken = 2003,
    UpgradeRequired = 2004,

    // 参数验证错误 (3000-3999)
    InvalidParameter = 3000,
    MissingRequiredParameter = 3001,
    UnsupportedProtocolVersion = 3002,

    // 限流相关错误 (4000-4999)
    TunnelLimitExceeded = 4000,
    DailyTrafficLimitExceeded = 4001,
    RpsLimitExceeded = 4002,
    SessionDurationLimitExceeded = 4003,
    DailySessionHoursExceeded = 4004,

    // 系统错误 (5000-5999)
    InternalError = 5000,
    ServiceUnavailable = 5001,
    DatabaseError = 5002,
    /// <summary>
    /// Each range has room for 1000 codes, so a new system code would take 5004.
    /// </summary>
    RedisError = 5003
}
