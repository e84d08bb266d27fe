/*
 * Tests the binary tunnel framing. Frames are written and read back through an in-memory stream to
 * check field equality, the fixed 38-byte header and the difference between versions 1 and 2 in
 * metadata. Further tests cover payload size limits, the TunnelFrameFactory builders, control
 * envelope decoding, and the exact messages FrameValidator gives for each broken frame.
 */
using System.Text;
using System.Text.Json;
using Brarotec.TunnelServer.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;
using Brarotec.TunnelServer.Infrastructure.Contracts.Exceptions;
using Brarotec.TunnelServer.Infrastructure.Contracts.Extensions;
using Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;
using Brarotec.TunnelServer.Infrastructure.Contracts.Validation;

namespace Brarotec.Tests;

public class FrameTests
{
    /// <summary>
    /// Records the stream length right after writing, so callers can check the exact byte count,
    /// then rewinds before reading.
    /// </summary>
    private static async Task<(TunnelFrame Frame, long Written)> RoundTrip(TunnelFrame frame)
    {
        using var stream = new MemoryStream();
        await stream.WriteTunnelFrameAsync(frame);
        var written = stream.Length;
        stream.Position = 0;
        return (await stream.ReadTunnelFrameAsync(), written);
    }

    [Fact]
    public async Task V2FrameWithPayloadAndMetadataReadsBackEqual()
    {
        var frame = new TunnelFrame
        {
            Type = TunnelFrameType.DataRequestStream, SessionId = Guid.NewGuid(), StreamId = Guid.NewGuid(),
            Payload = [1, 2, 3, 4, 5], Metadata = new() { ["host"] = "a.example", ["k"] = "v" }
        };

        var (read, _) = await RoundTrip(frame);

        // Frames built without a version are written as version 2.
        Assert.Equal(2, read.ProtocolVersion);
        Assert.Equal(frame.Type, read.Type);
        Assert.Equal(frame.SessionId, read.SessionId);
        Assert.Equal(frame.StreamId, read.StreamId);
        // PayloadLength was never set on the source frame; the reader fills it in from the header.
        Assert.Equal(5, read.PayloadLength);
        Assert.Equal(frame.Payload, read.Payload);
        Assert.Equal(frame.Metadata, read.Metadata);
    }

    [Fact]
    public async Task V1FrameHasNoMetadataTrailerAndV2EmptyMetadataReadsNull()
    {
        var v1 = new TunnelFrame
        {
            ProtocolVersion = 1, Type = TunnelFrameType.DataResponseStream, SessionId = Guid.NewGuid(),
            StreamId = Guid.NewGuid(), Payload = [9, 9], Metadata = new() { ["ignored"] = "yes" }
        };
        var (read1, written1) = await RoundTrip(v1);
        // Thirty-eight header bytes plus 2 payload bytes: version 1 writes no metadata trailer, so
        // the metadata set on the frame is dropped.
        Assert.Equal(38 + 2, written1);
        Assert.Null(read1.Metadata);
        Assert.Equal(v1.Payload, read1.Payload);

        var v2 = new TunnelFrame { Type = TunnelFrameType.Heartbeat, SessionId = Guid.NewGuid(), StreamId = Guid.Empty };
        var (read2, written2) = await RoundTrip(v2);
        // Version 2 writes 4 bytes after the header even with no payload and no metadata, and
        // empty metadata reads back as null rather than an empty map.
        Assert.Equal(38 + 4, written2);
        Assert.Null(read2.Metadata);
        Assert.Empty(read2.Payload);
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(16_777_217)]
    public async Task HeaderAnnouncingBadPayloadLengthIsRefused(int length)
    {
        // Byte 0 holds the version, byte 1 the type and bytes 34 to 37 the payload length in
        // machine byte order; bytes 2 to 33 stay zero. The stream holds only the header.
        var header = new byte[38];
        header[0] = 2;
        header[1] = (byte)TunnelFrameType.DataRequestStream;
        // Both -1 and 16,777,217, one above 16,777,216, must be refused from the header alone,
        // before any payload is read.
        BitConverter.GetBytes(length).CopyTo(header, 34);
        using var stream = new MemoryStream(header);

        await Assert.ThrowsAsync<ProtocolException>(() => stream.ReadTunnelFrameAsync());
    }

    [Fact]
    public void BuildersGiveTheirTypeStreamIdAndPayload()
    {
        var session = Guid.NewGuid();
        var stream = Guid.NewGuid();
        T Json<T>(TunnelFrame f) => JsonSerializer.Deserialize<T>(f.Payload, JsonOptions.Default)!;

        var error = TunnelFrameFactory.CreateErrorFrame(session, stream, StreamErrorCode.Timeout, "slow");
        Assert.Equal((TunnelFrameType.ErrorStream, stream), (error.Type, error.StreamId));
        var errorPayload = Json<StreamErrorPayload>(error);
        Assert.Equal((StreamErrorCode.Timeout, "slow"), (errorPayload.ErrorCode, errorPayload.ErrorMessage));

        var cancel = TunnelFrameFactory.CreateCancelFrame(session, stream, "bye");
        Assert.Equal((TunnelFrameType.CancelStream, stream), (cancel.Type, cancel.StreamId));
        // The cancel payload is JSON with a Reason field, and without a reason the payload is
        // empty.
        Assert.Equal("{\"Reason\":\"bye\"}", Encoding.UTF8.GetString(cancel.Payload));
        Assert.Empty(TunnelFrameFactory.CreateCancelFrame(session, stream).Payload);

        var window = TunnelFrameFactory.CreateWindowUpdateFrame(session, stream, 4096);
        Assert.Equal((TunnelFrameType.WindowUpdate, stream), (window.Type, window.StreamId));
        Assert.Equal(4096, Json<WindowUpdatePayload>(window).WindowSizeIncrement);

        var settings = TunnelFrameFactory.CreateSettingsFrame(session, new ProtocolSettings { InitialWindowSize = 1234 });
        // Settings and other connection-level frames use Guid.Empty as the stream id.
        Assert.Equal((TunnelFrameType.Settings, Guid.Empty), (settings.Type, settings.StreamId));
        Assert.Equal(1234, Json<ProtocolSettings>(settings).InitialWindowSize);

        var goAway = TunnelFrameFactory.CreateGoAwayFrame(session, stream, StreamErrorCode.SessionExpired, "debug");
        // GoAway uses Guid.Empty too and moves the given stream id into LastStreamId in its
        // payload.
        Assert.Equal((TunnelFrameType.GoAway, Guid.Empty), (goAway.Type, goAway.StreamId));
        var goAwayPayload = Json<GoAwayPayload>(goAway);
        Assert.Equal((stream, StreamErrorCode.SessionExpired), (goAwayPayload.LastStreamId, goAwayPayload.ErrorCode));

        var heartbeat = TunnelFrameFactory.CreateHeartbeatFrame(session);
        Assert.Equal(TunnelFrameType.Heartbeat, heartbeat.Type);
        Assert.Equal(Guid.Empty, heartbeat.StreamId);
        Assert.Empty(heartbeat.Payload);

        var reconnect = TunnelFrameFactory.CreateReconnectRequestFrame(session, "drain");
        Assert.Equal((TunnelFrameType.ReconnectRequest, Guid.Empty), (reconnect.Type, reconnect.StreamId));
        Assert.Equal("{\"Reason\":\"drain\"}", Encoding.UTF8.GetString(reconnect.Payload));

        var control = TunnelFrameFactory.CreateTunnelControlFrame(session, new ControlEnvelope { Op = "stop", DesiredState = "stopped" });
        Assert.Equal((TunnelFrameType.TunnelControl, Guid.Empty), (control.Type, control.StreamId));
        Assert.True(TunnelFrameFactory.TryReadControlEnvelope(control, out var envelope));
        Assert.Equal(("stop", "stopped"), (envelope!.Op, envelope.DesiredState));

        // Every builder stamps the session id and version 2, and its frame passes the validator.
        foreach (var frame in new[] { error, cancel, window, settings, goAway, heartbeat, reconnect, control })
        {
            Assert.Equal(session, frame.SessionId);
            Assert.Equal(2, frame.ProtocolVersion);
            FrameValidator.ValidateFrame(frame);
        }
    }

    [Fact]
    public void TryReadControlEnvelopeRefusesOtherTypesEmptyPayloadBadJsonAndNull()
    {
        TunnelFrame Frame(TunnelFrameType type, string payload) => new()
        {
            Type = type, SessionId = Guid.NewGuid(), StreamId = Guid.Empty, Payload = Encoding.UTF8.GetBytes(payload)
        };

        // Only TunnelControl frames decode. Empty payloads, broken JSON (which leaves the out
        // value null) and the JSON literal null all give false.
        Assert.False(TunnelFrameFactory.TryReadControlEnvelope(Frame(TunnelFrameType.Settings, "{\"Op\":\"stop\"}"), out _));
        Assert.False(TunnelFrameFactory.TryReadControlEnvelope(Frame(TunnelFrameType.TunnelControl, ""), out _));
        Assert.False(TunnelFrameFactory.TryReadControlEnvelope(Frame(TunnelFrameType.TunnelControl, "{not json"), out var bad));
        Assert.Null(bad);
        Assert.False(TunnelFrameFactory.TryReadControlEnvelope(Frame(TunnelFrameType.TunnelControl, "null"), out _));
    }

    [Fact]
    public void BlankReconnectReasonThrows()
    {
        // A blank reconnect reason throws, unlike cancel, where the reason is optional.
        Assert.ThrowsAny<ArgumentException>(() => TunnelFrameFactory.CreateReconnectRequestFrame(Guid.NewGuid(), "  "));
    }

    /// <summary>
    /// Only versions 1 and 2 pass. The declared length must be 0 to 16,777,216 and equal to the
    /// real byte count, so 5 declared against 4 bytes fails. Type 0x12 is refused, control frames
    /// must carry a payload, and a heartbeat must carry none.
    /// </summary>
    [Theory]
    [InlineData(0, TunnelFrameType.DataRequestStream, 0, 0, "Unsupported protocol version")]
    [InlineData(3, TunnelFrameType.DataRequestStream, 0, 0, "Unsupported protocol version")]
    [InlineData(2, TunnelFrameType.DataRequestStream, -1, 0, "Negative payload length")]
    [InlineData(2, TunnelFrameType.DataRequestStream, 16_777_217, 0, "Payload too large")]
    [InlineData(2, TunnelFrameType.DataRequestStream, 5, 4, "Payload length mismatch")]
    [InlineData(2, (TunnelFrameType)0x12, 0, 0, "Invalid frame type")]
    [InlineData(2, TunnelFrameType.Handshake, 0, 0, "Handshake frame must have payload")]
    [InlineData(2, TunnelFrameType.Heartbeat, 1, 1, "Heartbeat frame should not have payload")]
    [InlineData(2, TunnelFrameType.ErrorStream, 0, 0, "ErrorStream frame must have payload")]
    [InlineData(2, TunnelFrameType.WindowUpdate, 0, 0, "WindowUpdate frame must have payload")]
    [InlineData(2, TunnelFrameType.Settings, 0, 0, "Settings frame must have payload")]
    [InlineData(2, TunnelFrameType.GoAway, 0, 0, "GoAway frame must have payload")]
    [InlineData(2, TunnelFrameType.ReconnectRequest, 0, 0, "ReconnectRequest frame must have payload")]
    [InlineData(2, TunnelFrameType.TunnelControl, 0, 0, "TunnelControl frame must have payload")]
    public void ValidateFrameRefuses(byte version, TunnelFrameType type, int declared, int actual, string message)
    {
        var frame = new TunnelFrame
        {
            ProtocolVersion = version, Type = type, SessionId = Guid.NewGuid(), StreamId = Guid.NewGuid(),
            PayloadLength = declared, Payload = new byte[actual]
        };

        var ex = Assert.Throws<ProtocolException>(() => FrameValidator.ValidateFrame(frame));
        Assert.Contains(message, ex.Message);
    }

    /// <summary>
    /// Version 1 still validates, an empty heartbeat passes, and a handshake payload of exactly
    /// 16,777,216 bytes is allowed, so the limit is inclusive.
    /// </summary>
    [Theory]
    [InlineData(1, TunnelFrameType.DataRequestStream, 0)]
    [InlineData(2, TunnelFrameType.Heartbeat, 0)]
    [InlineData(2, TunnelFrameType.Handshake, 16_777_216)]
    public void ValidateFrameAccepts(byte version, TunnelFrameType type, int length)
    {
        FrameValidator.ValidateFrame(new TunnelFrame
        {
            ProtocolVersion = version, Type = type, SessionId = Guid.NewGuid(), StreamId = Guid.NewGuid(),
            PayloadLength = length, Payload = new byte[length]
        });
    }
}
