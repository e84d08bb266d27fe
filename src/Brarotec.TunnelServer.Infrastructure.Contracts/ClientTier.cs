namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// 🎯 唯一权威清单 - 客户端等级
/// 定义客户端支持的等级，控制协议支持和扩展功能访问
/// </summary>
public enum ClientTier
{
    /// <summary>
    /// 游客等级
    /// ✅ 支持: HTTP/HTTPS 协议、TCP 协议、所有基础功能
    /// ❌ 不支持: 扩展指令集
    /// </summary>
    Guest = 0,

    /// <summary>
    /// 免费等级
    /// ✅ 支持: HTTP/HTTPS 协议、TCP 协议、所有基础功能
    /// ❌ 不支持: 扩展指令集
    /// </summary>
    Free = 1,

    /// <summary>
    /// 个人版
    /// ✅ 支持: HTTP/HTTPS 协议、TCP 协议、所有基础功能
    /// ✅ 支持: 扩展指令集
    /// </summary>
    Personal = 10,

    /// <summary>
    /// 专业版
    /// ✅ 支持: HTTP/HTTPS 协议、TCP 协议、所有基础功能
    /// ✅ 支持: 扩展指令集
    /// </summary>
    Professional = 20,

    /// <summary>
    /// 企业版
    /// ✅ 支持: HTTP/HTTPS 协议、TCP 协议、所有基础功能
    /// ✅ 支持: 扩展指令集
    /// </summary>
    Business = 30
}
