using System;
using Brarotec.TunnelServer.Infrastructure.Contracts.Exceptions;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Validation;

/// <summary>
/// Contract-focused frame validation helpers.
/// </summary>
public static class FrameValidator
{
    // Wire format header size: Type(1) + Version(1) + SessionID(16) + StreamID(16) + PayloadLength(4)
    public const int HeaderSize = 1 + 1 + 16 + 16 + 4; // 38 bytes

    // Maximum payload size (16MB)
    public const int MaxPayloadSize = 16_777_216;

    // Supported protocol version range (inclusive).
    public const byte MinProtocolVersion = 1;
    /// <summary>
    /// Tied to the frame's own current version so raising that constant widens the accepted range
    /// too; version 0 is always rejected.
    /// </summary>
    public const byte MaxProtocolVersion = TunnelFrame.CurrentProtocolVersion;

    /// <summary>
    /// Validates a tunnel frame for correctness.
    /// </summary>
    /// <param name="frame">Frame to validate</param>
    /// <exception cref="ProtocolException">Frame is invalid</exception>
    public static void ValidateFrame(TunnelFrame frame)
    {
        // Explicit null check so callers always get a ProtocolException rather than a
        // NullReferenceException.
        if (frame is null)
        {
            throw new ProtocolException("Frame cannot be null");
        }

        // Validate protocol version
        if (frame.ProtocolVersion < MinProtocolVersion || frame.ProtocolVersion > MaxProtocolVersion)
        {
            throw new ProtocolException(
                $"Unsupported protocol version: {frame.ProtocolVersion} (supported: {MinProtocolVersion}-{MaxProtocolVersion})");
        }

        // Validate payload length
        if (frame.PayloadLength < 0)
        {
            throw new ProtocolException($"Negative payload length: {frame.PayloadLength}");
        }

        // 16,777,216 itself is allowed; one byte more is rejected.
        if (frame.PayloadLength > MaxPayloadSize)
        {
            throw new ProtocolException($"Payload too large: {frame.PayloadLength} bytes > {MaxPayloadSize} bytes (16MB)");
        }

        // Validate payload matches declared length
        var actualPayloadLength = frame.Payload?.Length ?? 0;
        // A null Payload counts as length 0, so a frame declaring 0 with no array passes, while
        // declaring 5 with a 4-byte array fails.
        if (actualPayloadLength != frame.PayloadLength)
        {
            throw new ProtocolException(
                $"Payload length mismatch: declared {frame.PayloadLength} bytes, actual {actualPayloadLength} bytes");
        }

        // Validate frame type is defined
        if (!Enum.IsDefined(typeof(TunnelFrameType), frame.Type))
        {
            // Runs after the length checks, so a frame with both a bad length and an unknown type
            // reports the length error.
            throw new ProtocolException($"Invalid frame type: {(byte)frame.Type}");
        }

        // Validate frame type specific constraints
        ValidateFrameTypeConstraints(frame);
    }

    /// <summary>
    /// Only assumed to run after ValidateFrame has checked that PayloadLength equals the real
    /// payload size, so these checks on the declared length also cover the bytes present.
    /// </summary>
    private static void ValidateFrameTypeConstraints(TunnelFrame frame)
    {
        // Types not listed here, and listed types whose payload condition fails, fall through with
        // no constraint.
        switch (frame.Type)
        {
            // Handshake must have payload (JWT + host header)
            case TunnelFrameType.Handshake when frame.PayloadLength == 0:
                throw new ProtocolException("Handshake frame must have payload");

            // Heartbeat should have no payload
            case TunnelFrameType.Heartbeat when frame.PayloadLength > 0:
                throw new ProtocolException("Heartbeat frame should not have payload");

            // ErrorStream must have error reason payload
            case TunnelFrameType.ErrorStream when frame.PayloadLength == 0:
                throw new ProtocolException("ErrorStream frame must have payload");

            // Control frames must have payload
            case TunnelFrameType.WindowUpdate when frame.PayloadLength == 0:
                throw new ProtocolException("WindowUpdate frame must have payload");

            case TunnelFrameType.Settings when frame.PayloadLength == 0:
                throw new ProtocolException("Settings frame must have payload");

            case TunnelFrameType.GoAway when frame.PayloadLength == 0:
                throw new ProtocolException("GoAway frame must have payload");

            case TunnelFrameType.ReconnectRequest when frame.PayloadLength == 0:
                throw new ProtocolException("ReconnectRequest frame must have payload");

            case TunnelFrameType.TunnelControl when frame.PayloadLength == 0:
                throw new ProtocolException("TunnelControl frame must have payload");
        }
    }
}
