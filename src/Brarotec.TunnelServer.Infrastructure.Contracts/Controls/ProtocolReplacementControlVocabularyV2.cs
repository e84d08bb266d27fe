/*
 * Validates and builds control envelopes for a per-command protocol replacement: read queries,
 * read reports, replacement commands and stored reports, each travelling in its own carrier slot
 * of a ControlEnvelope. IsValid checks the shared envelope header first: negotiation, version,
 * issuer, non-empty ids, a command id whose timestamp equals IssuedAtUtc, and a deadline window of
 * at most 30 seconds. It then requires exactly one carrier and dispatches on Op to a per-carrier
 * check. The Create methods build envelopes from payloads they validate first, copying identity
 * and timing so the header agrees with the payload. TryComputeProjectionSha256 hashes a valid
 * projection, and the classes below are JSON shapes that reject unknown members.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>Validates the strict per-command protocol-replacement control carrier.</summary>
public static class ProtocolReplacementControlVocabularyV2
{
    /// <summary>
    /// Each Op selects one arm of the switch in IsValid; an Op whose matching carrier is absent or
    /// malformed falls through to the default arm and is rejected.
    /// </summary>
    public const string OpRead = "protocol-replacement-read-v2";
    public const string OpReadReport = "protocol-replacement-read-report-v2";
    public const string OpCommand = "protocol-replacement-v2";
    public const string OpStored = "protocol-replacement-stored-v2";

    /// <summary>
    /// True when any of the four slots is set, even if several are; only IsValid enforces that
    /// exactly one is present.
    /// </summary>
    public static bool HasCarrier(ControlEnvelope e) =>
        e is not null && (e.ProtocolReplacementReadV2 is not null ||
            e.ProtocolReplacementReadResultV2 is not null ||
            e.ProtocolReplacementCommandV2 is not null || e.ProtocolReplacementStoredV2 is not null);

    /// <summary>
    /// When negotiated is false the result is always false. On every failure reason keeps the
    /// single fixed code; it becomes null only on success.
    /// </summary>
    public static bool IsValid(ControlEnvelope e, bool negotiated, out string reason)
    {
        reason = "INVALID_PROTOCOL_REPLACEMENT_CONTROL";
        // CommandTimestamp must yield a millisecond timestamp from CommandId, and IssuedAtUtc must
        // equal it exactly. The deadline must be strictly later and at most 30 s away: a gap of 30
        // s passes, 30.001 s or zero fails. Every non-replacement payload must be null, so this
        // envelope cannot double as another control.
        if (!negotiated || e is null || e.V != ControlEnvelope.CurrentVersion || e.IssuedBy != ControlVocabulary.IssuerCabinet || e.LicenseId == Guid.Empty ||
            e.TunnelId == Guid.Empty || e.ExpectedClientInstanceId is null ||
            e.ExpectedClientInstanceId == Guid.Empty ||
            !RemoteConfigurationVocabulary.CommandTimestamp(e.CommandId, out var idTimestamp) ||
            e.IssuedAtUtc.ToUnixTimeMilliseconds() != idTimestamp || e.DeadlineUtc <= e.IssuedAtUtc ||
            e.DeadlineUtc - e.IssuedAtUtc > TimeSpan.FromSeconds(30) || e.Configuration is not null ||
            e.ConfigurationReceipt is not null || e.ConfigurationRead is not null ||
            e.ConfigurationReadResult is not null || e.DesiredState is not null || e.Reason is not null ||
            e.Result is not null)
            return false;
        // Counts populated carriers; zero or two or more are rejected even when Op matches one of
        // them.
        var carriers = (e.ProtocolReplacementReadV2 is null ? 0 : 1) +
            (e.ProtocolReplacementReadResultV2 is null ? 0 : 1) +
            (e.ProtocolReplacementCommandV2 is null ? 0 : 1) + (e.ProtocolReplacementStoredV2 is null ? 0 : 1);
        if (carriers != 1) return false;
        // Each property pattern also demands V equal to the vocabulary Version and non-null inner
        // fields. A pattern that fails to match drops to the false default.
        var valid = e.Op switch
        {
            OpRead when e.ProtocolReplacementReadV2 is { V: ProtocolReplacementVocabularyV2.Version, OriginalCommandId: { } queryId,
                OriginalIssuedAtUtc: { } queryIssued, OriginalDeadlineUtc: { } queryDeadline } read =>
                queryId != e.CommandId && RemoteConfigurationVocabulary.CommandTimestamp(queryId, out var queryTimestamp) &&
                    queryIssued.ToUnixTimeMilliseconds() == queryTimestamp && queryDeadline > queryIssued &&
                    queryDeadline - queryIssued <= TimeSpan.FromSeconds(30) && e.IssuedAtUtc >= queryIssued &&
                    e.DeadlineUtc <= queryDeadline,
            OpReadReport when e.ProtocolReplacementReadResultV2 is { V: ProtocolReplacementVocabularyV2.Version, OriginalCommandId: { } resultId } report =>
                resultId != e.CommandId &&
                    RemoteConfigurationVocabulary.CommandTimestamp(resultId, out _) &&
                ((report.Availability == "available" &&
                  ProtocolReplacementVocabularyV2.IsValidProjection(report.Projection)) ||
                 (report.Availability == "unavailable" && report.Projection is null)),
            OpCommand when e.ProtocolReplacementCommandV2 is var command &&
                ProtocolReplacementVocabularyV2.IsValidCommand(command, true) => Matches(e, command!.Scope),
            OpStored when e.ProtocolReplacementStoredV2 is { } stored &&
                stored.StoredAtUtc is { } storedAt &&
                ProtocolReplacementVocabularyV2.IsValidStored(stored, storedAt) => Matches(e, stored.Scope),
            _ => false
        };
        // The null-forgiving value only silences the nullable warning on the success path.
        if (valid) reason = null!;
        return valid;
    }

    /// <summary>
    /// Field-by-field comparison of header and scope. Lifted nullable equality makes a null scope
    /// field unequal, and DateTimeOffset equality compares instants, so the same moment written
    /// with different offsets still matches.
    /// </summary>
    private static bool Matches(ControlEnvelope e, ProtocolReplacementScopeV2 s) =>
        e.LicenseId == s.LicenseId && e.TunnelId == s.OldTunnelId &&
        e.ExpectedClientInstanceId == s.ClientInstanceId && e.CommandId == s.CommandId &&
        e.IssuedAtUtc == s.IssuedAtUtc && e.DeadlineUtc == s.DeadlineUtc;

    /// <summary>
    /// Throws ArgumentException for a command IsValidCommand rejects; the .Value calls below depend
    /// on that validation having accepted the scope fields. The header is copied from the scope, so
    /// every field Matches compares agrees by construction.
    /// </summary>
    public static ControlEnvelope CreateCommand(ProtocolReplacementCommandV2 command)
    {
        if (!ProtocolReplacementVocabularyV2.IsValidCommand(command, true)) throw new ArgumentException("Invalid replacement command.");
        var scope = command.Scope;
        return new ControlEnvelope
        {
            Op = OpCommand, CommandId = scope.CommandId!.Value, LicenseId = scope.LicenseId!.Value,
            TunnelId = scope.OldTunnelId!.Value, ExpectedClientInstanceId = scope.ClientInstanceId,
            IssuedBy = ControlVocabulary.IssuerCabinet, IssuedAtUtc = scope.IssuedAtUtc!.Value, DeadlineUtc = scope.DeadlineUtc!.Value,
            ProtocolReplacementCommandV2 = command
        };
    }

    /// <summary>
    /// The query must be a valid read envelope, checked as if negotiated. The report reuses the
    /// query's CommandId, ids and window, and echoes the read's OriginalCommandId. That id already
    /// differs from CommandId, as the report arm requires. A null projection yields "unavailable";
    /// a non-null one must itself be valid or the call throws.
    /// </summary>
    public static ControlEnvelope CreateReadReport(ControlEnvelope query, ProtocolReplacementProjectionV2? projection)
    {
        if (query.Op != OpRead || !IsValid(query, true, out _) ||
            (projection is not null && !ProtocolReplacementVocabularyV2.IsValidProjection(projection)))
            throw new ArgumentException("Invalid replacement read.");
        return new ControlEnvelope
        {
            Op = OpReadReport, CommandId = query.CommandId, LicenseId = query.LicenseId, TunnelId = query.TunnelId,
            ExpectedClientInstanceId = query.ExpectedClientInstanceId, IssuedBy = ControlVocabulary.IssuerCabinet,
            IssuedAtUtc = query.IssuedAtUtc, DeadlineUtc = query.DeadlineUtc,
            ProtocolReplacementReadResultV2 = new()
            {
                V = ProtocolReplacementVocabularyV2.Version, OriginalCommandId = query.ProtocolReplacementReadV2!.OriginalCommandId,
                Availability = projection is null ? "unavailable" : "available", Projection = projection
            }
        };
    }

    /// <summary>
    /// Same construction as CreateCommand, but for a stored fact: it throws if StoredAtUtc is
    /// missing or IsValidStored rejects it, then copies the header from the scope.
    /// </summary>
    public static ControlEnvelope CreateStoredReport(ProtocolReplacementStoredV2 stored)
    {
        if (stored.StoredAtUtc is not { } storedAt || !ProtocolReplacementVocabularyV2.IsValidStored(stored, storedAt))
            throw new ArgumentException("Invalid replacement stored fact.");
        var scope = stored.Scope;
        return new ControlEnvelope
        {
            Op = OpStored, CommandId = scope.CommandId!.Value, LicenseId = scope.LicenseId!.Value,
            TunnelId = scope.OldTunnelId!.Value, ExpectedClientInstanceId = scope.ClientInstanceId,
            IssuedBy = ControlVocabulary.IssuerCabinet, IssuedAtUtc = scope.IssuedAtUtc!.Value, DeadlineUtc = scope.DeadlineUtc!.Value,
            ProtocolReplacementStoredV2 = stored
        };
    }

    /// <summary>
    /// Returns false with an empty digest when the projection is invalid. Otherwise the digest is
    /// 64 uppercase hex characters, as Convert.ToHexString produces.
    /// </summary>
    public static bool TryComputeProjectionSha256(ProtocolReplacementProjectionV2 p, out string digest)
    {
        digest = "";
        if (!ProtocolReplacementVocabularyV2.IsValidProjection(p)) return false;
        // Positional array, so element order is part of the digest: reordering, inserting or
        // dropping an entry changes every hash. The leading Version tags the layout, and Protocol is
        // hashed as its numeric value whatever the enum's JSON form is.
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(new object?[] {
            ProtocolReplacementVocabularyV2.Version, p.HostInstanceId, p.RunId, p.Revision, (int)p.Protocol!.Value, p.BackendRedacted, p.Backend,
            p.MaxConcurrentTcpConnections! });
        digest = Convert.ToHexString(SHA256.HashData(bytes));
        return true;
    }
}

/// <summary>The strict replacement scope carrier.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementScopeV2
{
    /// <summary>
    /// Version tag; the vocabulary validators decide which values are accepted.
    /// </summary>
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("licenseId")] public Guid? LicenseId { get; init; }
    [JsonPropertyName("commandId")] public Guid? CommandId { get; init; }
    /// <summary>
    /// Must equal the envelope TunnelId in Matches, and becomes it in the Create methods.
    /// </summary>
    [JsonPropertyName("oldTunnelId")] public Guid? OldTunnelId { get; init; }
    [JsonPropertyName("newTunnelId")] public Guid? NewTunnelId { get; init; }
    [JsonPropertyName("originalSessionId")] public Guid? OriginalSessionId { get; init; }
    /// <summary>
    /// Must equal the envelope ExpectedClientInstanceId in Matches.
    /// </summary>
    [JsonPropertyName("clientInstanceId")] public Guid? ClientInstanceId { get; init; }
    [JsonPropertyName("originHostInstanceId")] public Guid? OriginHostInstanceId { get; init; }
    [JsonPropertyName("originRunId")] public Guid? OriginRunId { get; init; }
    [JsonPropertyName("sourceProtocol")] public SessionProtocol? SourceProtocol { get; init; }
    [JsonPropertyName("targetProtocol")] public SessionProtocol? TargetProtocol { get; init; }
    [JsonPropertyName("expectedRevision")] public string? ExpectedRevision { get; init; }
    [JsonPropertyName("ownerRequestSha256")] public string? OwnerRequestSha256 { get; init; }
    [JsonPropertyName("ownerReservationAdmissionSha256")] public string? OwnerReservationAdmissionSha256 { get; init; }
    [JsonPropertyName("agentCommandSha256")] public string? AgentCommandSha256 { get; init; }
    /// <summary>
    /// IssuedAtUtc and DeadlineUtc must equal the envelope's to the instant, so a command scope
    /// carries the same 30-second window the header does.
    /// </summary>
    [JsonPropertyName("issuedAtUtc")] public DateTimeOffset? IssuedAtUtc { get; init; }
    [JsonPropertyName("deadlineUtc")] public DateTimeOffset? DeadlineUtc { get; init; }
}

/// <summary>The strict replacement command carrier.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementCommandV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    /// <summary>
    /// CreateCommand takes the envelope's command id, license, tunnel and timing from this scope.
    /// </summary>
    [JsonPropertyName("scope")] public ProtocolReplacementScopeV2? Scope { get; init; }
    [JsonPropertyName("backend")] public string? Backend { get; init; }
    [JsonPropertyName("maxConcurrentTcpConnections")] public int? MaxConcurrentTcpConnections { get; init; }
    /// <summary>
    /// Travels only in the command; the stored fact built from it has no such member.
    /// </summary>
    [JsonPropertyName("recoveryCredential")] public string? RecoveryCredential { get; init; }
}

/// <summary>Strict stored fact; carries no recovery credential.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementStoredV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("scope")] public ProtocolReplacementScopeV2? Scope { get; init; }
    [JsonPropertyName("newClientInstanceId")] public Guid? NewClientInstanceId { get; init; }
    [JsonPropertyName("storedRevision")] public string? StoredRevision { get; init; }
    [JsonPropertyName("candidateSha256")] public string? CandidateSha256 { get; init; }
    [JsonPropertyName("commitAdmittedAtUtc")] public DateTimeOffset? CommitAdmittedAtUtc { get; init; }
    /// <summary>
    /// Required by both IsValid and CreateStoredReport before IsValidStored runs.
    /// </summary>
    [JsonPropertyName("storedAtUtc")] public DateTimeOffset? StoredAtUtc { get; init; }
}

/// <summary>Replay query for a replacement's recovery.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementRecoveryQueryV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("queryId")] public Guid? QueryId { get; init; }
    [JsonPropertyName("issuedAtUtc")] public DateTimeOffset? IssuedAtUtc { get; init; }
    [JsonPropertyName("deadlineUtc")] public DateTimeOffset? DeadlineUtc { get; init; }
    /// <summary>
    /// The scope identifying which replacement the recovery query asks about.
    /// </summary>
    [JsonPropertyName("scope")] public ProtocolReplacementScopeV2? Scope { get; init; }
    [JsonPropertyName("recoveryCredential")] public string? RecoveryCredential { get; init; }
    [JsonPropertyName("stored")] public ProtocolReplacementStoredV2? Stored { get; init; }
}

/// <summary>The local backend snapshot of the stored replacement.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementMaterializationV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("licenseId")] public Guid? LicenseId { get; init; }
    [JsonPropertyName("newTunnelId")] public Guid? NewTunnelId { get; init; }
    [JsonPropertyName("protocol")] public SessionProtocol? Protocol { get; init; }
    [JsonPropertyName("storedFactSha256")] public string? StoredFactSha256 { get; init; }
    /// <summary>
    /// StoredRevision and CandidateSha256 repeat the same-named members of the stored fact.
    /// </summary>
    [JsonPropertyName("storedRevision")] public string? StoredRevision { get; init; }
    [JsonPropertyName("candidateSha256")] public string? CandidateSha256 { get; init; }
    [JsonPropertyName("newClientInstanceId")] public Guid? NewClientInstanceId { get; init; }
    [JsonPropertyName("agentCommandSha256")] public string? AgentCommandSha256 { get; init; }
    [JsonPropertyName("observedAtUtc")] public DateTimeOffset? ObservedAtUtc { get; init; }
}

/// <summary>Recovery progress of a replacement.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementProgressV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("queryId")] public Guid? QueryId { get; init; }
    [JsonPropertyName("scope")] public ProtocolReplacementScopeV2? Scope { get; init; }
    [JsonPropertyName("state")] public string? State { get; init; }
    /// <summary>
    /// The stored fact, carried alongside the materialization snapshot.
    /// </summary>
    [JsonPropertyName("stored")] public ProtocolReplacementStoredV2? Stored { get; init; }
    [JsonPropertyName("materialization")] public ProtocolReplacementMaterializationV2? Materialization { get; init; }
    /// <summary>
    /// Omitted from written JSON when null; the other members carry no such attribute.
    /// </summary>
    [JsonPropertyName("release"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ProtocolReplacementReleaseV2? Release { get; init; }
}

/// <summary>
/// Old-generation release evidence.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementReleaseV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("licenseId")] public Guid? LicenseId { get; init; }
    [JsonPropertyName("commandId")] public Guid? CommandId { get; init; }
    [JsonPropertyName("oldTunnelId")] public Guid? OldTunnelId { get; init; }
    [JsonPropertyName("newTunnelId")] public Guid? NewTunnelId { get; init; }
    [JsonPropertyName("storedFactSha256")] public string? StoredFactSha256 { get; init; }
    [JsonPropertyName("retirementSha256")] public string? RetirementSha256 { get; init; }
    [JsonPropertyName("ownerReceiptSha256")] public string? OwnerReceiptSha256 { get; init; }
    [JsonPropertyName("releaseSha256")] public string? ReleaseSha256 { get; init; }
    /// <summary>
    /// A numeric generation, held beside its own ReadySha256.
    /// </summary>
    [JsonPropertyName("readyGeneration")] public long? ReadyGeneration { get; init; }
    [JsonPropertyName("readySha256")] public string? ReadySha256 { get; init; }
    [JsonPropertyName("releasedAtUtc")] public DateTimeOffset? ReleasedAtUtc { get; init; }
}

/// <summary>The safe observation of one named backend.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementProjectionV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("hostInstanceId")] public Guid? HostInstanceId { get; init; }
    [JsonPropertyName("runId")] public Guid? RunId { get; init; }
    [JsonPropertyName("revision")] public string? Revision { get; init; }
    /// <summary>
    /// Hashed as its integer value by TryComputeProjectionSha256, independent of its JSON enum
    /// form.
    /// </summary>
    [JsonPropertyName("protocol")] public SessionProtocol? Protocol { get; init; }
    [JsonPropertyName("backend")] public string? Backend { get; init; }
    /// <summary>
    /// Hashed together with Backend, so both take part in the digest.
    /// </summary>
    [JsonPropertyName("backendRedacted")] public bool? BackendRedacted { get; init; }
    [JsonPropertyName("maxConcurrentTcpConnections")] public int? MaxConcurrentTcpConnections { get; init; }
}

/// <summary>
/// Read carrier naming the original command and its window; IsValid requires all three members and
/// that the enclosing envelope's window lies inside it. Unknown JSON members cause deserialization
/// to throw.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementReadV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("originalCommandId")] public Guid? OriginalCommandId { get; init; }
    [JsonPropertyName("originalIssuedAtUtc")] public DateTimeOffset? OriginalIssuedAtUtc { get; init; }
    [JsonPropertyName("originalDeadlineUtc")] public DateTimeOffset? OriginalDeadlineUtc { get; init; }
}

/// <summary>
/// Report carrier; Availability and Projection must agree as the report arm of IsValid demands, and
/// CreateReadReport always sets them consistently.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class ProtocolReplacementReadResultV2
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("originalCommandId")] public Guid? OriginalCommandId { get; init; }
    [JsonPropertyName("availability")] public string? Availability { get; init; }
    [JsonPropertyName("projection")] public ProtocolReplacementProjectionV2? Projection { get; init; }
}
