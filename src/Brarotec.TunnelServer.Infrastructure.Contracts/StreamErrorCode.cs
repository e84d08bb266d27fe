namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// 统一的StreamReset错误代码
/// 用于标准化不同协议(HTTP/TCP等)的错误表示
/// </summary>
public enum StreamErrorCode
{
    /// <summary>
    /// 无错误 - 正常流重置（主动）
    /// </summary>
    NoError = 0x0,
    
    /// <summary>
    /// 协议错误 - 帧格式、状态机等协议层错误
    /// </summary>
    ProtocolError = 0x1,
    
    /// <summary>
    /// 内部错误 - 服务器内部处理错误
    /// </summary>
    InternalError = 0x2,
    
    /// <summary>
    /// 流量控制错误 - 流量控制协议违规
    /// </summary>
    FlowControlError = 0x3,
    
    /// <summary>
    /// 流已关闭 - 尝试操作已关闭的流
    /// </summary>
    StreamClosed = 0x4,
    
    /// <summary>
    /// 帧大小错误 - 帧大小超出限制或格式错误
    /// </summary>
    FrameSizeError = 0x5,
    
    /// <summary>
    /// 超时错误 - 操作超时
    /// </summary>
    Timeout = 0x6,
    
    /// <summary>
    /// 后端服务不可达 - Backend连接失败
    /// </summary>
    BackendUnreachable = 0x7,
    
    /// <summary>
    /// 操作已取消 - 客户端主动取消（TCP场景）
    /// </summary>
    Cancelled = 0x8,
    
    /// <summary>
    /// 不支持的协议版本
    /// </summary>
    UnsupportedVersion = 0x9,
    
    /// <summary>
    /// 流未找到 - 尝试操作不存在的流
    /// </summary>
    StreamNotFound = 0xA,
    
    /// <summary>
    /// 会话已过期 - Session过期或无效
    /// </summary>
    SessionExpired = 0xB,
    
    /// <summary>
    /// 配额已超出 - 超过企业版免费额度
    /// </summary>
    QuotaExceeded = 0xC,
    
    /// <summary>
    /// 达到最大隧道数量 - 连接不世代隧道
    /// </summary>
    MaxTunnelsReached = 0xD,
    
    /// <summary>
    /// 硬件已被封禁 - 恶意行为导致的设备永久封禁
    /// </summary>
    HardwareBanned = 0xE,

    /// <summary>
    /// License已过期 - 授权码已超过有效期
    /// </summary>
    LicenseExpired = 0xF,

    /// <summary>
    /// See <see cref="AdmissionReasonCode.LicenseDeleted"/>.
    /// Retired per the reason rebranding design (2026-04-18 §3.2): wire value 0x10 stays
    /// reserved but is no longer emitted. The <see cref="TunnelReasonNotice"/> V3 body
    /// carries <c>Reason=LicenseDeleted</c> for the same admission outcome.
    /// </summary>
    LicenseDisabled = 0x10,

    /// <summary>
    /// 协议族不支持 - 唯一 TCP 协议族模型错误码。
    /// </summary>
    ProtocolNotSupported = 0x11,

    /// <summary>
    /// 证书已绑定到另一台设备 - 请联系管理员解绑
    /// </summary>
    LicenseBoundToOtherDevice = 0x12,

    /// <summary>
    /// 当前隧道身份已代际化，旧会话必须停止自动重连并刷新身份。
    /// </summary>
    TunnelSessionStale = 0x13,

    /// <summary>
    /// 兼容当前 .NET 控制面的目标会话不存在/已过期结果码。
    /// </summary>
    SessionNotFound = 0x14,

    /// <summary>
    /// 控制端按 authority DTO 行为处理资源分配尚未物化。
    /// </summary>
    AllocationNotYetMaterialized = 0x15,

    /// <summary>
    /// 同客户锚与 portal 已在处理中，尚未产生可回收的新资源；当前保留会话继续，客户端稍后重试。
    /// </summary>
    TunnelHeld = 0x16,
}
