namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// 隧道状态枚举
/// </summary>
public enum TunnelStatus
{
    /// <summary>正常可用</summary>
    Available = 0,
    
    /// <summary>已满</summary>
    Busy = 1,
    
    /// <summary>不可用</summary>
    Unavailable = 2
}
