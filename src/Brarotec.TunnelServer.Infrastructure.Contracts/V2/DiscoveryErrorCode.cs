namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// 发现查询错误码
/// 对齐 protocol.md Section 8.5.1 的 16 种错误码
/// </summary>
public enum DiscoveryErrorCode
{
    /// <summary>
    /// Codes 1 through 10 are contiguous; InternalError sits apart at 999.
    /// </summary>
    None = 0,

    /// <summary>账户没有任何许可证</summary>
    NoLicenses = 1,

    /// <summary>所有许可证已过期</summary>
    AllExpired = 2,

    /// <summary>所有许可证未激活</summary>
    AllInactive = 3,

    /// <summary>所有许可证都不支持请求的隧道协议族</summary>
    ProtocolNotSupported = 4,

    /// <summary>所有可用许可证都忙（无空闲隧道）</summary>
    AllBusy = 5,

    /// <summary>混合状态：部分忙、部分不可用</summary>
    Mixed = 6,

    /// <summary>所有许可证缺少可用订阅（Free 等级除外）</summary>
    AllUnpaid = 7,

    /// <summary>请求指定的 primary 主机不存在</summary>
    UnknownPrimaryHost = 8,

    /// <summary>客户端 semver 落入服务器禁止发起新 discovery 的 revoked cutoff</summary>
    ClientVersionRevoked = 9,

    /// <summary>presence 查询超出 25 host / 100 tunnel 批量上限</summary>
    PresencePollSlowDown = 10,

    /// <summary>内部错误</summary>
    InternalError = 999,
}
