namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// TCP 协议之上的传输方式。TCP 路线标识符（如 "tcp"、"tls"）在代码内统一走这一判别式。
/// </summary>
public enum TransportType
{
    /// <summary>
    /// Starts at 1, so default(TransportType) is not a named transport.
    /// </summary>
    Tcp = 1,
    Tls = 2,
    WebSocket = 3,
}
