/*
 * Validates configure commands and their configuration-report receipts under the negotiated
 * remote-configuration profile, and derives a digest that identifies a configure command. IsValid
 * first checks envelope-wide scope and timing through ValidScopeAndTime, then checks the payload
 * or receipt for the op. The digest is computed only for envelopes that pass IsValid. The helper
 * checks are internal, so the read profile applies the same rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Security.Cryptography;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

/// <summary>Explicit negotiated remote-configuration profile. No executable polymorphism.</summary>
public static class RemoteConfigurationVocabulary
{
    public const string OpConfigure = "configure";
    public const string OpReport = "configuration-report";
    public const string Stored = "stored";
    public const string Reconnecting = "reconnecting";
    public const string Applied = "applied";
    public const string Rejected = "rejected";
    public const string Failed = "failed";
    public const string Unknown = "unknown";
    public const string InvalidConfiguration = "invalid_configuration";
    public const string RevisionConflict = "revision_conflict";
    public const string CommandConflict = "command_conflict";
    public const string UnsupportedProtocol = "unsupported_protocol";
    public const string UnsupportedAgent = "unsupported_agent";
    public const string Expired = "expired";
    public const string StorageUnavailable = "storage_unavailable";
    public const string OutcomeUnknown = "outcome_unknown";
    public const string ReconnectFailed = "reconnect_failed";
    /// <summary>
    /// These are the reason codes a rejected receipt may carry, compared ordinally. Expired and
    /// outcome_unknown belong to the unknown state, and reconnect_failed belongs to the failed
    /// state.
    /// </summary>
    private static readonly HashSet<string> RejectedReasons = new(StringComparer.Ordinal)
    {
        InvalidConfiguration, RevisionConflict, CommandConflict, UnsupportedProtocol,
        UnsupportedAgent, StorageUnavailable,
    };

    public static bool IsValid(ControlEnvelope envelope, bool negotiatedRemoteConfiguration, out string reason)
    {
        reason = "invalid remote configuration envelope";
        if (!negotiatedRemoteConfiguration || envelope == null || envelope.V != ControlEnvelope.SupportedVersion
            || envelope.Op is not (OpConfigure or OpReport)) return false;
        // Read-profile fields make a write envelope invalid, mirroring the read profile's
        // exclusion of write fields.
        if (envelope.ConfigurationRead != null || envelope.ConfigurationReadResult != null) return false;
        if (!ValidScopeAndTime(envelope)) return false;
        if (envelope.Op == OpConfigure)
        {
            var payload = envelope.Configuration;
            // A null MaxConcurrentTcpConnections does not match the >= 0 pattern, so the count
            // must be present and non-negative.
            if (envelope.ConfigurationReceipt != null || payload == null
                || payload.V != ControlEnvelope.SupportedVersion
                || !Text(payload.ExpectedRevision, 256) || !Text(payload.Backend, 8192)
                || payload.Protocol is not (SessionProtocol.Tcp or SessionProtocol.Udp)
                || payload.MaxConcurrentTcpConnections is not >= 0) return false;
        }
        else if (envelope.Configuration != null || !ValidReceipt(envelope.ConfigurationReceipt)) return false;
        reason = string.Empty;
        return true;
    }

    /// <summary>SHA-256 over the server’s exact v15 inner-agent command projection; independent of issuer supersede metadata.</summary>
    public static bool TryComputeAgentCommandDigestV1(ControlEnvelope envelope, out string digest)
    {
        digest = string.Empty;
        // Only valid configure envelopes are hashed, with negotiation assumed. IsValid has already
        // required a non-empty ExpectedClientInstanceId, so reading its Value below cannot throw.
        if (envelope?.Op != OpConfigure || !IsValid(envelope, true, out _)) return false;
        var payload = envelope.Configuration!;
        // The digest depends on these member names and on the order in which they serialize, so
        // renaming, reordering or adding a member changes every digest.
        var canonical = new
        {
            agent = envelope.ExpectedClientInstanceId!.Value, commandId = envelope.CommandId,
            licenseId = envelope.LicenseId, tunnelId = envelope.TunnelId,
            issuedAtUtc = envelope.IssuedAtUtc, deadlineUtc = envelope.DeadlineUtc,
            issuedBy = envelope.IssuedBy,
            config = new { v = payload.V, expectedRevision = payload.ExpectedRevision, backend = payload.Backend,
                protocol = payload.Protocol, max = payload.MaxConcurrentTcpConnections },
        };
        // Convert.ToHexString turns the 32-byte hash into 64 uppercase hex characters, which is
        // the shape the read profile requires of CommandDigest.
        digest = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(canonical)));
        return true;
    }

    internal static bool ValidScopeAndTime(ControlEnvelope envelope)
    {
        // The command id must be a UUIDv7 whose millisecond field equals IssuedAtUtc exactly, and
        // the deadline must fall after issue by at most 30 seconds. For a command issued at T, a
        // deadline of T+30s passes, while T or T+30.001s fails. Result, DesiredState and Reason
        // must be absent.
        if (envelope.LicenseId == Guid.Empty || envelope.TunnelId == Guid.Empty
            || envelope.ExpectedClientInstanceId is not { } expectedClient || expectedClient == Guid.Empty
            || !ControlVocabulary.IsKnownIssuer(envelope.IssuedBy)
            || !CommandTimestamp(envelope.CommandId, out var timestamp)
            // The command GUID is the wire time source. Matching decoded times
            // prevent an alternate non-GUID clock from defeating the 30s bound.
            || envelope.IssuedAtUtc.ToUnixTimeMilliseconds() != timestamp
            || envelope.DeadlineUtc <= envelope.IssuedAtUtc
            || envelope.DeadlineUtc - envelope.IssuedAtUtc > TimeSpan.FromSeconds(30)
            || envelope.Result != null || envelope.DesiredState != null || envelope.Reason != null)
        {
            return false;
        }
        return true;
    }

    internal static bool ValidReceipt(RemoteConfigurationReceipt receipt)
    {
        // A revision, when present, must be valid text of at most 256 characters. Which states
        // require one is decided below.
        if (receipt is not { V: ControlEnvelope.SupportedVersion } || receipt.Revision is not null and var revision && !Text(revision, 256)) return false;
        // Stored, reconnecting and applied need a revision and no reason code. Rejected needs a
        // code from RejectedReasons and may omit the revision. Failed needs a revision and
        // reconnect_failed. Unknown needs outcome_unknown or expired.
        return receipt.State switch
        {
            Stored or Reconnecting or Applied => receipt.Revision != null && receipt.ReasonCode == null,
            Rejected => receipt.ReasonCode is { } rejected && RejectedReasons.Contains(rejected),
            Failed => receipt.Revision != null && receipt.ReasonCode == ReconnectFailed,
            Unknown => receipt.ReasonCode is OutcomeUnknown or Expired,
            _ => false,
        };
    }

    /// <summary>
    /// Rejects null, empty or whitespace-only text, text longer than the limit, and any control
    /// character such as a newline.
    /// </summary>
    internal static bool Text(string? text, int maximum)
        => !string.IsNullOrWhiteSpace(text) && text.Length <= maximum && !text.Any(char.IsControl);

    internal static bool CommandTimestamp(Guid id, out long milliseconds)
    {
        // Standard .NET UUID byte order is mixed-endian; construct the
        // documented big-endian layout explicitly rather than depending on the
        // host's little-endian Guid.ToByteArray layout.
        var bytes = id.ToByteArray(bigEndian: true);
        // The out value stays zero whenever the id is not a UUIDv7.
        milliseconds = 0;
        // Exact UUIDv7: version 7 and RFC variant 10.
        if (bytes[6] >> 4 != 7 || (bytes[8] & 0xc0) != 0x80) return false;
        // Folds the first six bytes, big-endian, into the 48-bit Unix millisecond timestamp; for
        // example, bytes 00 00 00 00 01 00 give 256.
        for (var i = 0; i < 6; i++) milliseconds = (milliseconds << 8) | bytes[i];
        return true;
    }
}
