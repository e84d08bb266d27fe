/*
 * Enums that describe a tunnel stream: its L7 protocol, combinable behaviour flags and stream
 * kind.
 */
namespace Brarotec.ProxyEntry.Infrastructure.Contracts;

public enum StreamProtocol
{
    Http = 1,
    Tcp = 2,
    Ws = 3,
    Grpc = 4
}

/// <summary>
/// Each member is its own bit, so flags combine with OR.
/// </summary>
[Flags]
public enum StreamCapabilities
{
    None = 0,
    KeepAlive = 1 << 0, // 1
    Chunked = 1 << 1, // 2
    EarlyData = 1 << 2, // 4
    Gzip = 1 << 3, // 8
    HalfClose = 1 << 4  // 16
}

public enum StreamKind
{
    Http,
    Tcp,
    WebSocket
}
