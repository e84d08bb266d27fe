namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Tunnel 协议帧类型枚举
/// 基于 QUIC 启发的设计，简化并统一基础通讯
/// </summary>
public enum TunnelFrameType : byte
{
    // ========================
    // HTTP Request 帧 (Client ↔ Server ↔ Backend)
    // ========================
    OpenRequestStream = 0x00,      // 打开HTTP请求流
    /// <summary>
    /// Values are single wire bytes (byte-backed enum); renumbering breaks compatibility with peers
    /// already deployed.
    /// </summary>
    DataRequestStream = 0x01,      // HTTP请求数据
    CloseRequestStream = 0x02,     // 关闭HTTP请求流

    // ========================
    // HTTP Response 帧 (Backend → Server → Client)
    // ========================
    OpenResponseStream = 0x03,     // 打开HTTP响应流
    DataResponseStream = 0x04,     // HTTP响应数据
    CloseResponseStream = 0x05,    // 关闭HTTP响应流

    // ========================
    // 系统管理帧
    // ========================
    Handshake = 0x06,              // 连接握手
    Heartbeat = 0x07,              // 心跳保活
    ErrorStream = 0x08,            // 流级错误通知
    CancelStream = 0x09,           // 流控制
    WindowUpdate = 0x0A,           // 流量控制更新
    GoAway = 0x0B,                 // 优雅关闭
    Settings = 0x0C,               // 连接参数协商
    /// <summary>
    /// Frames 0x0D through 0x0F form the uplink authentication exchange on reverse-connected TCP
    /// tunnels.
    /// </summary>
    UplinkAuth = 0x0D,             // Cloud→Client TCP tunnel上行认证（reverse connect，防止被侵犯和降级上行链路）
    UplinkAuthSuccess = 0x0E,      // Client→Cloud 认证成功确认
    UplinkAuthError = 0x0F,        // Client→Cloud 认证失败通知
    ReconnectRequest = 0x10,        // Server→Client 请求 Client 建立新连接
    /// <summary>
    /// Highest value in use is 0x11; new frame types need an unused byte.
    /// </summary>
    TunnelControl = 0x11,
}
