using System;
using System.Collections.Generic;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Represents a tunnel frame transmitted over multiplex connections.
/// </summary>
public sealed class TunnelFrame
{
    /// <summary>
    /// Wire protocol version this build speaks.
    /// </summary>
    public const byte CurrentProtocolVersion = 2;

    /// <summary>
    /// Frame type indicating the purpose of this frame.
    /// </summary>
    public required TunnelFrameType Type { get; init; }

    /// <summary>
    /// Protocol version (defaults to <see cref="CurrentProtocolVersion"/>).
    /// </summary>
    public byte ProtocolVersion { get; init; } = CurrentProtocolVersion;

    /// <summary>
    /// Session ID for this tunnel connection (GUID).
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Stream ID for multiplexing multiple requests over one connection (per-request GUID).
    /// Use Guid.Empty for control frames.
    /// </summary>
    public required Guid StreamId { get; init; }

    /// <summary>
    /// Payload length in bytes. Maximum 16MB (16,777,216 bytes).
    /// </summary>
    public int PayloadLength { get; init; }

    /// <summary>
    /// Frame payload data.
    /// </summary>
    public byte[] Payload { get; init; } = [];

    /// <summary>
    /// Metadata key-value pairs (for future extensibility).
    /// </summary>
    public Dictionary<string, string>? Metadata { get; init; }
}
