namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// 🎯 唯一权威清单 - 隧道别名类型
/// 定义隧道标识符的各种格式和用途
/// </summary>
public enum TunnelAliasType
{
    /// <summary>
    /// UUID子域名
    /// 格式: abc123-def456-ghi789.public.server.com
    /// 用途: 公共访问，基于隧道级唯一标识符
    /// </summary>
    UuidSubdomain = 0,

    /// <summary>
    /// 人类可读子域名
    /// 格式: {AutoTunnelCustomAlias}.public.server.com (例如 mytunnel.public.server.com)
    /// 用途: 显式声明的自定义子域，优先级高于按设备 Slot 生成的别名
    /// </summary>
    HumanSubdomain = 1,

    /// <summary>
    /// 自定义域名
    /// 格式: app.mydomain.com
    /// 用途: 用户自有域名绑定
    /// </summary>
    CustomDomain = 2,

    /// <summary>
    /// TCP端口号
    /// 格式: 12345
    /// 用途: 服务端注册低层 TCP 连接
    /// </summary>
    TcpPort = 3,

    /// <summary>
    /// Internal development session id used by local loopback/tool flows.
    /// Brarotec.TunnelClient no longer formats product aliases from DevSessionId.
    /// </summary>
    [System.Obsolete("Use TunnelId-based approach instead of DevSessionId")]
    DevSessionAlias = 4,

    /// <summary>
    /// Root domain from a user-owned custom-domain authorization.
    /// Format: example.com
    /// </summary>
    CustomDomainApex = 5,

    /// <summary>
    /// Safe single-label subdomain under a custom-domain authorization.
    /// Format: app.example.com
    /// </summary>
    CustomDomainSubdomain = 6,
}
