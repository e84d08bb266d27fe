namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Canonical classification of every <see cref="StreamErrorCode"/>.
/// </summary>
public static class StreamErrorCodePolicy
{
    /// <summary>
    /// The values here are <i>intended</i> handling; fielded clients are not
    /// known to honour them at handshake time.
    /// </summary>
    public static readonly bool IsHonouredAtHandshakeByFieldedClients = false;

    /// <summary>
    /// Exhaustive over <see cref="StreamErrorCode"/>; an unhandled value throws.
    /// </summary>
    public static StreamErrorHandling IntendedHandling(StreamErrorCode code) => code switch
    {
        StreamErrorCode.NoError => StreamErrorHandling.None,
        StreamErrorCode.ProtocolError => StreamErrorHandling.Terminal,
        StreamErrorCode.InternalError => StreamErrorHandling.RetryKeepingTunnelId,
        StreamErrorCode.FlowControlError => StreamErrorHandling.Terminal,
        StreamErrorCode.StreamClosed => StreamErrorHandling.None,
        StreamErrorCode.FrameSizeError => StreamErrorHandling.Terminal,

        StreamErrorCode.Timeout => StreamErrorHandling.RetryKeepingTunnelId,
        StreamErrorCode.BackendUnreachable => StreamErrorHandling.RetryKeepingTunnelId,
        StreamErrorCode.Cancelled => StreamErrorHandling.None,

        // Permanent — fail, do not retry.
        StreamErrorCode.UnsupportedVersion => StreamErrorHandling.Terminal,
        StreamErrorCode.StreamNotFound => StreamErrorHandling.Terminal,
        StreamErrorCode.SessionExpired => StreamErrorHandling.Terminal,
        StreamErrorCode.QuotaExceeded => StreamErrorHandling.Terminal,
        StreamErrorCode.MaxTunnelsReached => StreamErrorHandling.Terminal,
        StreamErrorCode.HardwareBanned => StreamErrorHandling.Terminal,
        StreamErrorCode.LicenseExpired => StreamErrorHandling.Terminal,
        StreamErrorCode.LicenseDisabled => StreamErrorHandling.Terminal,
        StreamErrorCode.ProtocolNotSupported => StreamErrorHandling.Terminal,
        StreamErrorCode.LicenseBoundToOtherDevice => StreamErrorHandling.Terminal,

        // Retry with a fresh tunnel identity.
        StreamErrorCode.TunnelSessionStale => StreamErrorHandling.RetryClearingTunnelId,
        StreamErrorCode.SessionNotFound => StreamErrorHandling.RetryClearingTunnelId,

        // Retry keeping the existing tunnel identity.
        StreamErrorCode.AllocationNotYetMaterialized => StreamErrorHandling.RetryKeepingTunnelId,
        StreamErrorCode.TunnelHeld => StreamErrorHandling.RetryKeepingTunnelId,
    };
}
