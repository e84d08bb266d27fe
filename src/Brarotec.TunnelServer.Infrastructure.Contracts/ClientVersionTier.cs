namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// 客户端版本档位。升级决策与撤销原因解耦后，功能客户端缺字段时默认仍为 OK 且不附 guidance。
/// </summary>
public enum ClientVersionTier
{
    /// <summary>
    /// Ok is 0, so a default or missing value reads as no upgrade guidance.
    /// </summary>
    Ok = 0,
    Info = 1,
    Recommended = 2,
    Warning = 3,
    Blocked = 4,
}
