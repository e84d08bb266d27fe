namespace Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

/// <summary>
/// WINDOW_UPDATE frame payload.
/// Increases the stream receive window by the specified amount.
/// </summary>
public sealed class WindowUpdatePayload
{
    /// <summary>
    /// Additional bytes the sender is allowed to write.
    /// Should be added to the <b>stream-level</b> window, not connection-level.
    /// </summary>
    public required int WindowSizeIncrement { get; init; }
}
