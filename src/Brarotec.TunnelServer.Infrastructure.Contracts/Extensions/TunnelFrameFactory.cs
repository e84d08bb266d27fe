/*
 * Builds ready-to-send TunnelFrame values for each frame type, all stamped with the current
 * protocol version. Payloads are serialized to UTF-8 JSON with the shared JsonOptions, and
 * PayloadLength is set from the serialized byte count so the writer sends exactly those bytes.
 * Frames that concern the whole session rather than one stream carry Guid.Empty as their stream
 * id. TryReadControlEnvelope reverses CreateTunnelControlFrame.
 */
using System.Text.Json;
using Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Extensions;

public static class TunnelFrameFactory
{
    /// <summary>
    /// Targets one stream. The error code, optional message and optional detail pairs go into a
    /// StreamErrorPayload.
    /// </summary>
    public static TunnelFrame CreateErrorFrame(
        Guid sessionId, Guid streamId,
        StreamErrorCode errorCode, string? errorMessage = null,
        Dictionary<string, string>? details = null)
    {
        var payload = new StreamErrorPayload
        {
            ErrorCode = errorCode,
            ErrorMessage = errorMessage,
            Details = details
        };

        // Serializing the payload once here keeps PayloadLength and Payload in step.
        byte[] payloadBytes = JsonSerializer.SerializeToUtf8Bytes(payload, JsonOptions.Default);

        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.ErrorStream,
            SessionId = sessionId,
            StreamId = streamId,
            Payload = payloadBytes,
            PayloadLength = payloadBytes.Length
        };
    }

    public static TunnelFrame CreateCancelFrame(Guid sessionId, Guid streamId, string? reason = null)
    {
        // With no reason the payload is empty and PayloadLength is 0. Otherwise it is a small JSON
        // object holding a single Reason property.
        byte[] payloadBytes = reason != null
            ? JsonSerializer.SerializeToUtf8Bytes(new { Reason = reason }, JsonOptions.Default)
            : [];

        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.CancelStream,
            SessionId = sessionId,
            StreamId = streamId,
            Payload = payloadBytes,
            PayloadLength = payloadBytes.Length
        };
    }

    /// <summary>
    /// The increment is passed through unchecked, so zero or negative values are serialized as
    /// given.
    /// </summary>
    public static TunnelFrame CreateWindowUpdateFrame(Guid sessionId, Guid streamId, int windowSizeIncrement)
    {
        var payload = new WindowUpdatePayload { WindowSizeIncrement = windowSizeIncrement };
        byte[] payloadBytes = JsonSerializer.SerializeToUtf8Bytes(payload, JsonOptions.Default);

        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.WindowUpdate,
            SessionId = sessionId,
            StreamId = streamId,
            Payload = payloadBytes,
            PayloadLength = payloadBytes.Length
        };
    }

    /// <summary>
    /// Settings apply to the whole session, hence the empty stream id.
    /// </summary>
    public static TunnelFrame CreateSettingsFrame(Guid sessionId, ProtocolSettings settings)
    {
        byte[] payloadBytes = JsonSerializer.SerializeToUtf8Bytes(settings, JsonOptions.Default);

        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.Settings,
            SessionId = sessionId,
            StreamId = Guid.Empty,
            Payload = payloadBytes,
            PayloadLength = payloadBytes.Length
        };
    }

    /// <summary>
    /// lastStreamId goes only into the payload. The frame's own stream id stays empty because
    /// GOAWAY is session-wide.
    /// </summary>
    public static TunnelFrame CreateGoAwayFrame(
        Guid sessionId, Guid lastStreamId, StreamErrorCode errorCode, string? debugData = null)
    {
        var payload = new GoAwayPayload
        {
            LastStreamId = lastStreamId,
            ErrorCode = errorCode,
            DebugData = debugData
        };

        byte[] payloadBytes = JsonSerializer.SerializeToUtf8Bytes(payload, JsonOptions.Default);

        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.GoAway,
            SessionId = sessionId,
            StreamId = Guid.Empty,
            Payload = payloadBytes,
            PayloadLength = payloadBytes.Length
        };
    }

    /// <summary>
    /// Heartbeats carry no body: an empty payload with length 0.
    /// </summary>
    public static TunnelFrame CreateHeartbeatFrame(Guid sessionId)
    {
        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.Heartbeat,
            SessionId = sessionId,
            StreamId = Guid.Empty,
            Payload = [],
            PayloadLength = 0
        };
    }

    /// <summary>
    /// Builds a server → client <c>ReconnectRequest</c> control frame carrying the given reason.
    /// </summary>
    public static TunnelFrame CreateReconnectRequestFrame(Guid sessionId, string reason)
    {
        // Unlike a cancel frame, a reconnect request needs a reason, and null, empty or whitespace
        // input throws.
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        byte[] payloadBytes = JsonSerializer.SerializeToUtf8Bytes(new { Reason = reason }, JsonOptions.Default);
        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.ReconnectRequest,
            SessionId = sessionId,
            StreamId = Guid.Empty,
            Payload = payloadBytes,
            PayloadLength = payloadBytes.Length
        };
    }

    /// <summary>
    /// Builds a bidirectional <c>TunnelControl</c> envelope frame
    /// carrying a serialized ControlEnvelope as a TUNNEL_CONTROL frame.
    /// </summary>
    public static TunnelFrame CreateTunnelControlFrame(Guid sessionId, ControlEnvelope envelope)
    {
        // A null envelope throws before any frame is built.
        ArgumentNullException.ThrowIfNull(envelope);
        byte[] payloadBytes = JsonSerializer.SerializeToUtf8Bytes(envelope, JsonOptions.Default);
        return new TunnelFrame
        {
            ProtocolVersion = TunnelFrame.CurrentProtocolVersion,
            Type = TunnelFrameType.TunnelControl,
            SessionId = sessionId,
            StreamId = Guid.Empty,
            Payload = payloadBytes,
            PayloadLength = payloadBytes.Length,
        };
    }

    /// <summary>Attempts to parse a ControlEnvelope from a TUNNEL_CONTROL frame payload.</summary>
    public static bool TryReadControlEnvelope(TunnelFrame frame, out ControlEnvelope? envelope)
    {
        envelope = null;
        // Frames of any other type, or a null frame, are refused without looking at the payload.
        if (frame is null || frame.Type != TunnelFrameType.TunnelControl)
        {
            return false;
        }

        if (frame.Payload is null || frame.Payload.Length == 0)
        {
            return false;
        }

        // Only JsonException is caught. The parsed envelope is not passed through
        // ControlVocabulary.IsValid here, so callers still need that check.
        try
        {
            envelope = JsonSerializer.Deserialize<ControlEnvelope>(frame.Payload, JsonOptions.Default);
        }
        catch (JsonException)
        {
            envelope = null;
            return false;
        }

        // A payload that is the JSON literal null deserializes to null, so it also returns false.
        return envelope is not null;
    }
}
