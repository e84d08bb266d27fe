/*
 * Reads and writes TunnelFrame values over a Stream in a fixed binary layout. A 38-byte header
 * comes first, then the payload bytes, then, when the frame version is 2 or higher, a 4-byte
 * length and a JSON metadata object. The writer and reader must keep the same offsets and the same
 * length marker rules, or the stream loses alignment for every later frame. Integers and Guids use
 * BitConverter and Guid byte-array order, so both ends need the same byte order.
 */
using System.Text.Json;
using System.Buffers.Binary;
using System.Buffers;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;
using Brarotec.TunnelServer.Infrastructure.Contracts.Exceptions;
using Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Extensions;

/// <summary>
/// Provides enhanced binary serialization and deserialization support for <see cref="TunnelFrame"/> instances
/// over streams, using the fixed v2 header layout.
/// </summary>
public static class TunnelFrameExtensions
{
    /// <summary>
    /// Header layout: version (1) + type (1) + session Guid (16) + stream Guid (16) + payload
    /// length (4) = 38, so the offsets fall at 2, 18 and 34.
    /// </summary>
    private const int HeaderSize = 38;
    private const int SessionIdOffset = 2;
    private const int StreamIdOffset = 18;
    private const int PayloadLengthOffset = 34;
    /// <summary>
    /// Read once from a default ProtocolSettings, which gives 16 * 1024 * 1024 = 16,777,216 bytes.
    /// A negotiated Settings frame does not change this limit.
    /// </summary>
    private static readonly int MaxFrameSize = new ProtocolSettings().MaxFrameSize;

    /// <summary>
    /// Reads one tunnel frame from the stream.
    /// </summary>
    public static async Task<TunnelFrame> ReadTunnelFrameAsync(this Stream stream, CancellationToken cancellationToken = default)
    {
        // ========= Fixed Header (38 bytes) =========
        var header = new byte[HeaderSize];
        // ReadExactlyAsync keeps reading until the buffer is full and throws if the stream ends
        // first, so a partial header never gets parsed.
        await stream.ReadExactlyAsync(header, 0, header.Length, cancellationToken);

        // Parse header fields
        byte version = header[0];
        // The type byte is cast without a range check, so an unknown value becomes an undefined
        // enum member.
        var type = (TunnelFrameType)header[1];
        // Range slices copy 16 bytes each: bytes 2 to 17 give the session id and bytes 18 to 33
        // give the stream id.
        var sessionId = new Guid(header[SessionIdOffset..StreamIdOffset]);
        var streamId = new Guid(header[StreamIdOffset..PayloadLengthOffset]);
        int length = BitConverter.ToInt32(header, PayloadLengthOffset);
        // The length is checked before allocating, so a negative or oversized value from the wire
        // cannot force a huge buffer.
        if (length < 0 || length > MaxFrameSize)
        {
            throw new ProtocolException($"Invalid frame payload length {length}.");
        }

        // ========= Payload =========
        var payload = new byte[length];
        // A zero-length payload still yields an empty array rather than null.
        if (length > 0)
        {
            await stream.ReadExactlyAsync(payload, 0, length, cancellationToken);
        }

        // ========= Metadata (version 2 and later) =========
        Dictionary<string, string>? metadata = null;
        // The metadata length is always present for version 2 and up, even when there is no
        // metadata, so it must be read to keep the stream aligned.
        if (version >= 2)
        {
            var metadataLengthBytes = new byte[4];
            await stream.ReadExactlyAsync(metadataLengthBytes, 0, 4, cancellationToken);
            int metadataLength = BitConverter.ToInt32(metadataLengthBytes, 0);
            // Only the upper bound is checked. The -1 written for "no metadata" falls through,
            // because the block below runs only for positive lengths, and leaves metadata null.
            if (metadataLength > MaxFrameSize)
            {
                throw new ProtocolException($"Invalid frame metadata length {metadataLength}.");
            }

            if (metadataLength > 0)
            {
                var metadataBytes = new byte[metadataLength];
                await stream.ReadExactlyAsync(metadataBytes, 0, metadataLength, cancellationToken);
                // Metadata is a flat JSON object of string pairs, such as {"a":"b"}.
                metadata = JsonSerializer.Deserialize<Dictionary<string, string>>(metadataBytes, JsonOptions.Default);
            }
        }

        return new TunnelFrame
        {
            ProtocolVersion = version,
            Type = type,
            SessionId = sessionId,
            StreamId = streamId,
            PayloadLength = length,
            Payload = payload,
            Metadata = metadata
        };
    }

    /// <summary>
    /// Writes a tunnel frame to the stream.
    /// </summary>
    public static async Task WriteTunnelFrameAsync(this Stream stream, TunnelFrame tunnelFrame, CancellationToken cancellationToken = default)
    {
        var header = new byte[HeaderSize];
        header[0] = tunnelFrame.ProtocolVersion;
        header[1] = (byte)tunnelFrame.Type;
        tunnelFrame.SessionId.ToByteArray().CopyTo(header, SessionIdOffset);
        tunnelFrame.StreamId.ToByteArray().CopyTo(header, StreamIdOffset);

        // An explicit PayloadLength wins. Otherwise the length is taken from the payload array,
        // and a null payload gives 0.
        int payloadLength = tunnelFrame.PayloadLength > 0
            ? tunnelFrame.PayloadLength
            : tunnelFrame.Payload?.Length ?? 0;
        BitConverter.GetBytes(payloadLength).CopyTo(header, PayloadLengthOffset);

        // Write header
        await stream.WriteAsync(header, cancellationToken);

        // Write payload
        if (tunnelFrame.Payload is { Length: > 0 })
        {
            await stream.WriteAsync(tunnelFrame.Payload, cancellationToken);
        }

        // Write metadata (version 2 and later)
        if (tunnelFrame.ProtocolVersion >= 2)
        {
            // A null or empty dictionary is written as the -1 marker instead of an empty JSON
            // object, and the reader turns it back into null metadata.
            if (tunnelFrame.Metadata is { Count: > 0 })
            {
                var metadataBytes = JsonSerializer.SerializeToUtf8Bytes(tunnelFrame.Metadata, JsonOptions.Default);
                var metadataLengthBytes = BitConverter.GetBytes(metadataBytes.Length);

                await stream.WriteAsync(metadataLengthBytes, cancellationToken);
                await stream.WriteAsync(metadataBytes, cancellationToken);
            }
            else
            {
                // Write metadata length marker without metadata
                var metadataLengthBytes = BitConverter.GetBytes(-1); // No metadata present
                await stream.WriteAsync(metadataLengthBytes, cancellationToken);
            }
        }

        // Window updates are not flushed, so they may wait in any stream buffer until a later
        // frame's write flushes them.
        if (tunnelFrame.Type != TunnelFrameType.WindowUpdate) // Skip flush for window updates, buffer them
        {
            await stream.FlushAsync(cancellationToken);
        }
    }
}
