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

        Assert.Equal(2, read.ProtocolVersion);
        Assert.Equal(frame.Type, read.Type);
        Assert.Equal(frame.SessionId, read.SessionId);
        Assert.Equal(frame.StreamId, read.StreamId);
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
        Assert.Equal(38 + 2, written1);
        Assert.Null(read1.Metadata);
        Assert.Equal(v1.Payload, read1.Payload);

        var v2 = new TunnelFrame { Type = TunnelFrameType.Heartbeat, SessionId = Guid.NewGuid(), StreamId = Guid.Empty };
        var (read2, written2) = await RoundTrip(v2);
        Assert.Equal(38 + 4, written2);
        Assert.Null(read2.Metadata);
        Assert.Empty(read2.Payload);
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(16_777_217)]
    public async Task HeaderAnnouncingBadPayloadLengthIsRefused(int length)
    {
        var header = new byte[38];
        header[0] = 2;
        header[1] = (byte)TunnelFrameType.DataRequestStream;
        BitConverter.GetBytes(length).CopyTo(header, 34);
        using var stream = new MemoryStream(header);

        await Assert.ThrowsAsync<ProtocolException>(() => stream.ReadTunnelFrameAsync());
    }
}
