using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Brarotec.ProxyEntry.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.ProxyEntry.Client;

/// <summary>
/// Payload reader for ProxyEntry tunnel frames.
/// Handles deserialization of metadata frames with null checks and error handling.
/// </summary>
public sealed class ProxyEntryPayloadReader
{
    private readonly ILogger<ProxyEntryPayloadReader>? _logger;

    public ProxyEntryPayloadReader(ILogger<ProxyEntryPayloadReader>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Reads and deserializes METADATA frame payload (TunnelStreamMetadataDto).
    /// Returns null if payload is empty (backward compatibility).
    /// Throws InvalidOperationException if payload is malformed.
    /// </summary>
    public TunnelStreamMetadataDto? ReadStreamMetadata(byte[] payload)
    {
        // A null or empty payload gives null instead of an error, so callers must handle null both
        // here and when the JSON literal null is deserialized.
        if (payload == null || payload.Length == 0)
        {
            _logger?.LogDebug("METADATA frame has empty payload");
            return null;
        }

        try
        {
            // JSON deserialization (backward compatibility)
            var metadata = JsonSerializer.Deserialize<TunnelStreamMetadataDto>(payload, JsonOptions.Default);

            _logger?.LogDebug("Deserialized TunnelStreamMetadataDto: Protocol={Protocol}, Kind={Kind}",
                metadata?.Protocol, metadata?.Kind);

            return metadata;
        }
        catch (JsonException ex)
        {
            // The raw payload is decoded as UTF-8 and copied in full into both the log and the
            // exception message, with no length limit; invalid bytes become replacement characters
            // instead of throwing.
            var payloadText = Encoding.UTF8.GetString(payload);
            _logger?.LogError(ex, "Failed to deserialize TunnelStreamMetadataDto. Payload: {Payload}", payloadText);
            throw new InvalidOperationException(
                $"Failed to deserialize TunnelStreamMetadataDto. Payload: {payloadText}", ex);
        }
    }
}
