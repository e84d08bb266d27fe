/*
 * Validates and hashes the version 2 messages of a protocol replacement, in which an old tunnel is
 * replaced by a new one whose protocol differs (HTTP or TCP). The checks build in layers: request
 * scope, then full scope, then command, stored fact, recovery query, progress and release, each
 * reusing the earlier ones. Three SHA-256 digests form a chain: the owner request digest sits in
 * the fields hashed for the agent command digest, and the agent command digest sits in the fields
 * hashed for the stored fact digest. No state is kept, and time enters only through the caller's
 * now.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

public static class ProtocolReplacementVocabularyV2
{
    public const int Version = 2;
    /// <summary>
    /// Progress states checked by IsValidProgress: the first four carry no stored fact, StoredHeld
    /// and AllocationIssued carry only a stored fact, CoreMaterialized adds a materialization, and
    /// Released also needs a release record.
    /// </summary>
    public const string Unknown = "unknown", Admitted = "admitted", PublicationArmed = "publication_armed", StoredHeld = "stored_held", AllocationIssued = "allocation_issued", CoreMaterialized = "core_materialized", RejectedNoCommit = "rejected_no_commit", Released = "released";
    /// <summary>
    /// Tolerance for clock differences between parties; for example, a stored time up to 5 seconds
    /// ahead of now still passes IsValidStored.
    /// </summary>
    public static TimeSpan ClockSkew => TimeSpan.FromSeconds(5);
    public static bool IsValidScope(ProtocolReplacementScopeV2 s) => ValidScope(s, true);
    /// <summary>
    /// The CommandId must encode a timestamp equal to IssuedAtUtc in Unix milliseconds, and the
    /// deadline must fall after issue by at most 30 seconds: issued at T with deadline T+30s
    /// passes, T+30.001s fails.
    /// </summary>
    private static bool ValidRequestScope(ProtocolReplacementScopeV2? s) => s is { V: Version } && Id(s.LicenseId) && Id(s.CommandId) && Id(s.OldTunnelId) && Id(s.OriginalSessionId) && Id(s.ClientInstanceId) && Id(s.OriginHostInstanceId) && Id(s.OriginRunId) && Protocol(s.SourceProtocol) && Protocol(s.TargetProtocol) && s.SourceProtocol != s.TargetProtocol && Text(s.ExpectedRevision, 256) && s.IssuedAtUtc is { } i && s.DeadlineUtc is { } d && RemoteConfigurationVocabulary.CommandTimestamp(s.CommandId!.Value, out var c) && i.ToUnixTimeMilliseconds() == c && d > i && d - i <= TimeSpan.FromSeconds(30);
    /// <summary>
    /// requireDigest is false only while the agent command digest is being computed, because that
    /// hash cannot be part of its own input.
    /// </summary>
    private static bool ValidScope(ProtocolReplacementScopeV2? s, bool requireDigest) => ValidRequestScope(s) && s is not null && Id(s.NewTunnelId) && s.OldTunnelId != s.NewTunnelId && Hex(s.OwnerRequestSha256) && Hex(s.OwnerReservationAdmissionSha256) && (!requireDigest || Hex(s.AgentCommandSha256));
    /// <summary>
    /// An HTTP target must carry a TCP connection limit of exactly 0, while a TCP target accepts
    /// any non-negative limit, 0 included.
    /// </summary>
    private static bool ValidCandidate(ProtocolReplacementCommandV2? command) => command is { V: Version } && ValidRequestScope(command.Scope) && Text(command.Backend, 8192) && command.MaxConcurrentTcpConnections is { } n && n >= 0 && (command.Scope!.TargetProtocol != SessionProtocol.Http || command.MaxConcurrentTcpConnections == 0);
    /// <summary>
    /// Hashes the candidate fields as a JSON array in fixed order, so moving or adding an element
    /// changes every digest. Enums go in as ints and times as UtcTicks, so the same instant gives
    /// the same bytes whatever its offset. The result is uppercase hex, and digest stays empty on
    /// failure.
    /// </summary>
    public static bool TryComputeOwnerRequestSha256(ProtocolReplacementCommandV2? command, out string digest)
    {
        digest = string.Empty;
        if (!ValidCandidate(command)) return false;
        var s = command!.Scope!;
        var canonical = JsonSerializer.SerializeToUtf8Bytes(new object?[] { Version, s.LicenseId, s.CommandId, s.OldTunnelId, s.OriginalSessionId, s.ClientInstanceId, s.OriginHostInstanceId, s.OriginRunId, (int)s.SourceProtocol!, (int)s.TargetProtocol!, s.ExpectedRevision, s.IssuedAtUtc!.Value.UtcTicks, s.DeadlineUtc!.Value.UtcTicks, command.Backend, command.MaxConcurrentTcpConnections });
        digest = Convert.ToHexString(SHA256.HashData(canonical));
        return true;
    }
    /// <summary>
    /// Recomputes the agent digest rather than trusting the stored field, so a change to any hashed
    /// field of the command makes it invalid.
    /// </summary>
    public static bool IsValidCommand(ProtocolReplacementCommandV2? command, bool negotiated) => negotiated && command is { V: Version } && ValidScope(command.Scope, true) && Credential(command.RecoveryCredential) && TryComputeAgentCommandSha256(command, out var digest) && EqualHash(command.Scope!.AgentCommandSha256, digest);
    public static bool TryComputeAgentCommandSha256(ProtocolReplacementCommandV2? command, out string digest)
    {
        digest = string.Empty;
        // The agent digest is only produced once the embedded owner request digest matches a fresh
        // recomputation.
        if (command is not { V: Version } || !ValidScope(command.Scope, false) || !TryComputeOwnerRequestSha256(command, out var expected) || !EqualHash(command.Scope!.OwnerRequestSha256, expected)) return false;
        var s = command.Scope!;
        // Stored hex digests are uppercased before hashing, so a lowercase copy of the same hash
        // yields the same agent digest.
        var canonical = JsonSerializer.SerializeToUtf8Bytes(new object?[] { Version, s.LicenseId, s.CommandId, s.OldTunnelId, s.NewTunnelId, s.OriginalSessionId, s.ClientInstanceId, s.OriginHostInstanceId, s.OriginRunId, (int)s.SourceProtocol!, (int)s.TargetProtocol!, s.ExpectedRevision, s.OwnerRequestSha256.ToUpperInvariant(), s.OwnerReservationAdmissionSha256.ToUpperInvariant(), s.IssuedAtUtc!.Value.UtcTicks, s.DeadlineUtc!.Value.UtcTicks, command.Backend, command.MaxConcurrentTcpConnections });
        digest = Convert.ToHexString(SHA256.HashData(canonical));
        return true;
    }
    /// <summary>
    /// Commit admission may precede issue by up to ClockSkew and must come before the deadline.
    /// Storage must not precede admission and may be at most 5 seconds ahead of now.
    /// </summary>
    public static bool IsValidStored(ProtocolReplacementStoredV2? stored, DateTimeOffset now) => stored is { V: Version } && ValidScope(stored.Scope, true) && Id(stored.NewClientInstanceId) && stored.NewClientInstanceId != stored.Scope.ClientInstanceId && Text(stored.StoredRevision, 256) && Hex(stored.CandidateSha256) && stored.CommitAdmittedAtUtc is { } a && stored.StoredAtUtc is { } b && stored.Scope.IssuedAtUtc!.Value - a <= ClockSkew && (a < stored.Scope.DeadlineUtc!.Value) && b >= a && b - now <= ClockSkew;
    public static bool TryComputeStoredFactSha256(ProtocolReplacementStoredV2? stored, out string digest)
    {
        digest = string.Empty;
        // Validating against StoredAtUtc as now makes the future check pass by construction, so
        // the digest does not depend on the current clock.
        if (stored?.StoredAtUtc is not { } mark || !IsValidStored(stored, mark)) return false;
        var s = stored.Scope;
        var canonical = JsonSerializer.SerializeToUtf8Bytes(new object?[] { Version, s.LicenseId, s.CommandId, s.OldTunnelId, s.NewTunnelId, s.OriginalSessionId, s.ClientInstanceId, s.OriginHostInstanceId, s.OriginRunId, (int)s.SourceProtocol!, (int)s.TargetProtocol!, s.ExpectedRevision, s.OwnerRequestSha256.ToUpperInvariant(), s.OwnerReservationAdmissionSha256.ToUpperInvariant(), s.AgentCommandSha256.ToUpperInvariant(), s.IssuedAtUtc!.Value.UtcTicks, s.DeadlineUtc!.Value.UtcTicks, stored.NewClientInstanceId, stored.StoredRevision, stored.CandidateSha256.ToUpperInvariant(), stored.CommitAdmittedAtUtc!.Value.UtcTicks, stored.StoredAtUtc!.Value.UtcTicks });
        digest = Convert.ToHexString(SHA256.HashData(canonical));
        return true;
    }
    /// <summary>
    /// A recovery query has its own id, distinct from the command id, with the same timestamp rule
    /// but a 10 second window, and now must lie before its deadline. An attached stored fact must
    /// be valid and share the query's scope.
    /// </summary>
    public static bool IsValidRecoveryQuery(ProtocolReplacementRecoveryQueryV2? query, bool negotiated, DateTimeOffset now) => negotiated && query is { V: Version } && ValidScope(query.Scope, true) && Credential(query.RecoveryCredential) && Id(query.QueryId) && query.QueryId != query.Scope.CommandId && query.IssuedAtUtc is { } i && query.DeadlineUtc is { } d && RemoteConfigurationVocabulary.CommandTimestamp(query.QueryId!.Value, out var c) && i.ToUnixTimeMilliseconds() == c && d > i && d - i <= TimeSpan.FromSeconds(10) && i - now <= ClockSkew && now < d && (query.Stored is null || IsValidStored(query.Stored, now) && SameScope(query.Stored.Scope, query.Scope));
    /// <summary>
    /// Defaults allowReleased to false, so a Released progress fails through this overload.
    /// </summary>
    public static bool IsValidProgress(ProtocolReplacementProgressV2? progress, ProtocolReplacementRecoveryQueryV2? query, bool negotiated, DateTimeOffset now) => IsValidProgress(progress, query, negotiated, now, false);
    public static bool IsValidProgress(ProtocolReplacementProgressV2? progress, ProtocolReplacementRecoveryQueryV2? query, bool negotiated, DateTimeOffset now, bool allowReleased)
    {
        if (!IsValidRecoveryQuery(query, negotiated, now) || progress is not { V: Version } || progress.QueryId != query!.QueryId || !SameScope(progress.Scope, query.Scope)) return false;
        // RejectedNoCommit is refused when the query already holds a stored fact, because a commit
        // was then recorded.
        if (progress.State is Unknown or Admitted or PublicationArmed or RejectedNoCommit) return progress.Stored is null && progress.Materialization is null && progress.Release is null && (progress.State != RejectedNoCommit || query.Stored is null);
        // Any other state string, null included, fails here.
        if (progress.State is not (StoredHeld or AllocationIssued or CoreMaterialized or Released) || !IsValidStored(progress.Stored, now) || !SameScope(progress.Stored!.Scope, progress.Scope)) return false;
        if (query.Stored is not null && !SameStored(progress.Stored, query.Stored)) return false;
        if (progress.State is StoredHeld or AllocationIssued) return progress.Materialization is null && progress.Release is null;
        // Released needs allowReleased and a valid release record; CoreMaterialized must carry no
        // release.
        if (progress.State is Released ? !allowReleased || !IsValidRelease(progress.Release, progress.Stored, now) : progress.Release is not null) return false;
        var m = progress.Materialization; var s = progress.Scope;
        // The materialization must agree with the scope and the stored fact, including the
        // recomputed stored fact digest. Its observation time may be at most 5 seconds before
        // storage and at most 5 seconds after now.
        return m is { V: Version } && m.LicenseId == s.LicenseId && m.NewTunnelId == s.NewTunnelId && m.Protocol == s.TargetProtocol && Text(m.StoredRevision, 256) && m.StoredRevision == progress.Stored.StoredRevision && EqualHash(m.CandidateSha256, progress.Stored.CandidateSha256) && m.NewClientInstanceId == progress.Stored.NewClientInstanceId && EqualHash(m.AgentCommandSha256, s.AgentCommandSha256) && TryComputeStoredFactSha256(progress.Stored, out var storedFact) && EqualHash(m.StoredFactSha256, storedFact) && m.ObservedAtUtc is { } observed && progress.Stored.StoredAtUtc!.Value - observed <= ClockSkew && observed - now <= ClockSkew;
    }
    /// <summary>
    /// Both times must be UTC and at least 5 seconds below DateTimeOffset.MaxValue, so that adding
    /// ClockSkew cannot throw. With storage at T and now at T+10s, the release time must fall in
    /// [T-5s, T+15s]. The four other hashes are only checked for form.
    /// </summary>
    public static bool IsValidRelease(ProtocolReplacementReleaseV2? release, ProtocolReplacementStoredV2? stored, DateTimeOffset now) => IsValidStored(stored, now) && release is { V: Version } && release.ReadyGeneration is > 0 && release.LicenseId == stored!.Scope.LicenseId && release.CommandId == stored.Scope.CommandId && release.OldTunnelId == stored.Scope.OldTunnelId && release.NewTunnelId == stored.Scope.NewTunnelId && TryComputeStoredFactSha256(stored, out var factDigest) && EqualHash(release.StoredFactSha256, factDigest) && Hex(release.RetirementSha256) && Hex(release.OwnerReceiptSha256) && Hex(release.ReleaseSha256) && Hex(release.ReadySha256) && release.ReleasedAtUtc is { } releasedAt && releasedAt.Offset == TimeSpan.Zero && releasedAt >= DateTimeOffset.UnixEpoch && releasedAt <= DateTimeOffset.MaxValue.AddSeconds(-5) && now.Offset == TimeSpan.Zero && now >= DateTimeOffset.UnixEpoch && now <= DateTimeOffset.MaxValue.AddSeconds(-5) && releasedAt >= stored.StoredAtUtc!.Value.Subtract(ClockSkew) && releasedAt <= now.Add(ClockSkew);
    /// <summary>
    /// The backend is either redacted, with the flag true and no value, or shown, with the flag
    /// false and text containing none of '@', '?' or '#'. A missing flag fails both branches.
    /// </summary>
    public static bool IsValidProjection(ProtocolReplacementProjectionV2? projection) => projection is { V: Version } && Id(projection.HostInstanceId) && Id(projection.RunId) && Text(projection.Revision, 256) && Protocol(projection.Protocol) && projection.MaxConcurrentTcpConnections is { } n && n >= 0 && (projection.Protocol != SessionProtocol.Http || projection.MaxConcurrentTcpConnections == 0) && ((projection.BackendRedacted == true && projection.Backend is null) || (projection.BackendRedacted == false && Text(projection.Backend, 8192) && projection.Backend!.IndexOfAny(['@', '?', '#']) < 0));
    private static bool SameStored(ProtocolReplacementStoredV2 a, ProtocolReplacementStoredV2 b) => SameScope(a.Scope, b.Scope) && a.NewClientInstanceId == b.NewClientInstanceId && a.StoredRevision == b.StoredRevision && EqualHash(a.CandidateSha256, b.CandidateSha256) && a.CommitAdmittedAtUtc == b.CommitAdmittedAtUtc && a.StoredAtUtc == b.StoredAtUtc;
    /// <summary>
    /// Both scopes must be valid; hash fields compare without regard to case.
    /// </summary>
    private static bool SameScope(ProtocolReplacementScopeV2 a, ProtocolReplacementScopeV2 b) => ValidScope(a, true) && ValidScope(b, true) && a.LicenseId == b.LicenseId && a.CommandId == b.CommandId && a.OldTunnelId == b.OldTunnelId && a.NewTunnelId == b.NewTunnelId && a.OriginalSessionId == b.OriginalSessionId && a.ClientInstanceId == b.ClientInstanceId && a.OriginHostInstanceId == b.OriginHostInstanceId && a.OriginRunId == b.OriginRunId && a.SourceProtocol == b.SourceProtocol && a.TargetProtocol == b.TargetProtocol && a.ExpectedRevision == b.ExpectedRevision && EqualHash(a.OwnerRequestSha256, b.OwnerRequestSha256) && EqualHash(a.OwnerReservationAdmissionSha256, b.OwnerReservationAdmissionSha256) && EqualHash(a.AgentCommandSha256, b.AgentCommandSha256) && a.IssuedAtUtc == b.IssuedAtUtc && a.DeadlineUtc == b.DeadlineUtc;
    private static bool Protocol(SessionProtocol? p) => p is SessionProtocol.Http or SessionProtocol.Tcp;
    /// <summary>
    /// Null and Guid.Empty are both rejected.
    /// </summary>
    private static bool Id(Guid? id) => id is { } v && v != Guid.Empty;
    private static bool Text(string? value, int maximum) => RemoteConfigurationVocabulary.Text(value, maximum);
    /// <summary>
    /// Exactly 64 hex digits, in either case.
    /// </summary>
    private static bool Hex(string? value) => value is { Length: 64 } && value.All(Uri.IsHexDigit);
    /// <summary>
    /// Two identical strings that are not well-formed hex still compare unequal.
    /// </summary>
    private static bool EqualHash(string? a, string? b) => Hex(a) && Hex(b) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Exactly 43 characters drawn from letters, digits, '-' and '_'.
    /// </summary>
    private static bool Credential(string? value) => value is { Length: 43 } && value.All(c => c is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '-' or '_');
}
