namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// 许可证不可用原因
/// </summary>
public enum LicenseUnavailabilityReason
{
    /// <summary>许可证已过期</summary>
    Expired = 1,

    /// <summary>许可证未激活</summary>
    Inactive = 2,

    /// <summary>许可证不支持请求的隧道协议族</summary>
    ProtocolNotSupported = 3,

    /// <summary>许可证的所有隧道都在忙</summary>
    Busy = 4,

    /// <summary>授权没有固定 TCP 网关端口（BYOS-only）</summary>
    NoReservedTcpPort = 5,
}
