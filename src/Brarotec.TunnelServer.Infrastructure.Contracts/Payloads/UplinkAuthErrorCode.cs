namespace Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

/// <summary>
/// UplinkAuthError 帧的机器可读错误码。语义对齐 RFC-2025 的 UPLINK_AUTH_* 四类错误与 99 兜底，
/// 线上编码为 1 字节整数。
/// </summary>
public enum UplinkAuthErrorCode : byte
{
    /// <summary>token 基础字段非法或签名不匹配。</summary>
    InvalidToken = 1,

    /// <summary>token 已过期。</summary>
    TokenExpired = 2,

    /// <summary>token 已被消费，一次性令牌的 jti 命中。</summary>
    TokenReused = 3,

    /// <summary>token 指向的 public host 不属于当前节点。</summary>
    PublicHostMismatch = 4,

    /// <summary>token 类型错误。</summary>
    InvalidTokenType = 5,

    /// <summary>服务端内部窗口异常；客户端应终止该次拨号。</summary>
    InternalError = 99,
}
