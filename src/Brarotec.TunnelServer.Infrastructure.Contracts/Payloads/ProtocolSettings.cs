namespace Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

/// <summary>
/// Defaults double as protocol limits: TunnelFrameExtensions reads MaxFrameSize from a fresh
/// instance, so changing the 16 MB default changes the largest payload and metadata length a reader
/// accepts.
/// </summary>
public sealed class ProtocolSettings
{
    /// <summary>Maximum frame payload size in bytes.</summary>
    public int MaxFrameSize { get; init; } = 16 * 1024 * 1024; // 16 MB

    /// <summary>Initial per-stream flow-control window in bytes.</summary>
    public int InitialWindowSize { get; init; } = 64 * 1024; // 64 KB

    /// <summary>Stream idle timeout in milliseconds.</summary>
    public int StreamTimeout { get; init; } = 30_000; // 30 s

    /// <summary>Heartbeat interval in milliseconds.</summary>
    public int HeartbeatInterval { get; init; } = 5_000; // 5 s
}
