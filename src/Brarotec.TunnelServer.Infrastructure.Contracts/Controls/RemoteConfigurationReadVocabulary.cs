/*
 * Checks that a control envelope is a well-formed configuration read or read report under the
 * negotiated profile, reusing the scope, time, text and receipt rules of
 * RemoteConfigurationVocabulary. A read asks either for a projection of current settings or for
 * the receipt of an earlier UUIDv7 command. A report echoes that kind and pairs its availability
 * with exactly the fields that availability allows. Any field outside the chosen shape fails the
 * whole envelope.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

/// <summary>Exact negotiated configuration-read profile; independent of the existing write profile.</summary>
public static class RemoteConfigurationReadVocabulary
{
    /// <summary>
    /// These wire strings are matched by exact equality in the patterns below, so their spelling
    /// and case are part of the protocol.
    /// </summary>
    public const string OpRead = "configuration-read";
    public const string OpReport = "configuration-read-report";
    public const string Projection = "projection";
    public const string Receipt = "receipt";
    public const string Available = "available";
    public const string Unknown = "unknown";
    public const string Unavailable = "unavailable";

    public static bool IsValid(ControlEnvelope envelope, bool negotiatedRemoteConfiguration, out string reason)
    {
        // Set before any check so every early false return carries this message; it is cleared
        // only after every check passes.
        reason = "invalid configuration read envelope";
        // Configuration and ConfigurationReceipt belong to the write profile, so their presence
        // makes a read envelope invalid.
        if (!negotiatedRemoteConfiguration || envelope == null || envelope.V != ControlEnvelope.SupportedVersion
            || envelope.Op is not (OpRead or OpReport) || !RemoteConfigurationVocabulary.ValidScopeAndTime(envelope)
            || envelope.Configuration != null || envelope.ConfigurationReceipt != null)
        {
            return false;
        }
        if (envelope.Op == OpRead)
        {
            var request = envelope.ConfigurationRead;
            // A null request makes the version comparison true, so Kind is never read from a null
            // request.
            if (envelope.ConfigurationReadResult != null || request?.V != ControlEnvelope.SupportedVersion || !Selection(request.Kind, request.OriginalCommandId)) return false;
        }
        else
        {
            var result = envelope.ConfigurationReadResult;
            if (envelope.ConfigurationRead != null || result?.V != ControlEnvelope.SupportedVersion || !Selection(result.Kind, result.OriginalCommandId) || result.Availability is not (Available or Unknown or Unavailable)) return false;
            // There are three report shapes. A result that is not available carries no payload. An
            // available projection carries only a valid projection. An available receipt carries a
            // non-empty original session id, a 64-character hex digest and a valid receipt, and no
            // projection.
            if (result.Availability != Available) { if (result.Projection != null || result.Receipt != null || result.CommandDigest != null || result.OriginalSessionId != null) return false; }
            else if (result.Kind == Projection) { if (result.Receipt != null || result.CommandDigest != null || result.OriginalSessionId != null || !ValidProjection(result.Projection)) return false; }
            else if (result.Projection != null || !result.OriginalSessionId.HasValue || (result.OriginalSessionId == Guid.Empty) || result.CommandDigest is not { Length: 64 } || !result.CommandDigest.All(Uri.IsHexDigit) || !RemoteConfigurationVocabulary.ValidReceipt(result.Receipt)) return false;
        }
        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// A projection read must not name a command. A receipt read must name one whose id decodes as
    /// a UUIDv7 timestamp. Any other kind fails.
    /// </summary>
    private static bool Selection(string kind, Guid? original) => kind switch { Projection => !original.HasValue, Receipt => original.HasValue && RemoteConfigurationVocabulary.CommandTimestamp(original.Value, out _), _ => false };
    /// <summary>
    /// Either the backend is redacted and absent, or it is present, at most 8192 characters and
    /// free of '@', '?' and '#'. A null BackendRedacted or a null MaxConcurrentTcpConnections
    /// fails.
    /// </summary>
    private static bool ValidProjection(RemoteConfigurationProjection projection)
        => projection is { V: ControlEnvelope.SupportedVersion } && RemoteConfigurationVocabulary.Text(projection.Revision, 256)
        && projection.Protocol is SessionProtocol.Tcp or SessionProtocol.Udp
        && projection.MaxConcurrentTcpConnections is >= 0
        && ((projection.BackendRedacted == true && projection.Backend == null)
            || (projection.BackendRedacted == false && RemoteConfigurationVocabulary.Text(projection.Backend, 8192) && projection.Backend!.IndexOfAny(['@', '?', '#']) < 0));
}

/// <summary>
/// Unknown JSON properties make deserialization fail instead of being ignored.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)] public sealed class RemoteConfigurationProjection
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("revision")] public string? Revision { get; init; }
    [JsonPropertyName("protocol")] public SessionProtocol? Protocol { get; init; }
    [JsonPropertyName("backend")] [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Backend { get; init; }
    [JsonPropertyName("backendRedacted")] public bool? BackendRedacted { get; init; }
    [JsonPropertyName("maxConcurrentTcpConnections")] public int? MaxConcurrentTcpConnections { get; init; }
}
