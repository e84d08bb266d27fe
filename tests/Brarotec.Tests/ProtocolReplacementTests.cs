/*
 * Tests for protocol replacement control messages, which move a tunnel from HTTP to TCP, and for
 * the V2 rules that check them. Fixed ids and times feed small builders that make commands, stored
 * records, recovery queries and projections. Signed computes the owner digest and then the agent
 * digest, in that order, because the agent digest covers the owner digest. The tests then check
 * several things: envelopes built by the Control factories, a round trip through a tunnel frame,
 * time windows, the progress state machine and projection shape rules. Most checks take a flag
 * that must be true, and a false flag makes them fail.
 */
using Brarotec.TunnelServer.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;
using Brarotec.TunnelServer.Infrastructure.Contracts.Extensions;
using V2 = Brarotec.TunnelServer.Infrastructure.Contracts.Controls.ProtocolReplacementVocabularyV2;
using Control = Brarotec.TunnelServer.Infrastructure.Contracts.Controls.ProtocolReplacementControlVocabularyV2;

namespace Brarotec.Tests;

public class ProtocolReplacementTests
{
    /// <summary>
    /// Shared by every command and recovery query, so a query's credential always matches the
    /// command it asks about.
    /// </summary>
    private const string Credential = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQ";
    /// <summary>
    /// 64 hex characters, the length of a SHA-256 digest in hex. It fills digest fields whose form
    /// is checked but not their value. Where a real agent digest is compared, it is refused.
    /// </summary>
    private static readonly string Hex = new('a', 64);

    // Issued in the past so that stored, query and release times can all lie before "now".
    private static readonly DateTimeOffset Issued =
        DateTimeOffset.FromUnixTimeMilliseconds(DateTimeOffset.UtcNow.AddSeconds(-10).ToUnixTimeMilliseconds());

    /// <summary>
    /// Three seconds after Issued, so still about seven seconds before the real clock.
    /// </summary>
    private static readonly DateTimeOffset Now = Issued.AddSeconds(3);

    /// <summary>
    /// Every id a test needs, created together so one scope, stored record and query can share
    /// them.
    /// </summary>
    private sealed record Ids(Guid License, Guid Command, Guid Old, Guid New, Guid Session, Guid Client, Guid Host, Guid Run)
    {
        /// <summary>
        /// The command id is a version 7 GUID stamped with Issued. The other ids are random, so
        /// each call gives an unrelated scope.
        /// </summary>
        public static Ids Create() => new(Guid.NewGuid(), Guid.CreateVersion7(Issued), Guid.NewGuid(), Guid.NewGuid(),
            Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
    }

    /// <summary>
    /// Builds an HTTP-to-TCP command with a 20 second deadline. With no owner or agent digest it is
    /// unsigned, and CreateCommand refuses it.
    /// </summary>
    private static ProtocolReplacementCommandV2 Command(Ids i, string? owner = null, string? agent = null, string backend = "127.0.0.1:22") => new()
    {
        V = 2, Backend = backend, MaxConcurrentTcpConnections = 10, RecoveryCredential = Credential,
        Scope = new ProtocolReplacementScopeV2
        {
            V = 2, LicenseId = i.License, CommandId = i.Command, OldTunnelId = i.Old, NewTunnelId = i.New,
            OriginalSessionId = i.Session, ClientInstanceId = i.Client, OriginHostInstanceId = i.Host, OriginRunId = i.Run,
            SourceProtocol = SessionProtocol.Http, TargetProtocol = SessionProtocol.Tcp, ExpectedRevision = "rev-1",
            OwnerRequestSha256 = owner, OwnerReservationAdmissionSha256 = Hex, AgentCommandSha256 = agent,
            IssuedAtUtc = Issued, DeadlineUtc = Issued.AddSeconds(20)
        }
    };

    /// <summary>A command with its owner digest, then its agent digest, as the owner and cabinet set them.</summary>
    private static ProtocolReplacementCommandV2 Signed(Ids i)
    {
        // The owner digest is taken over the command without either digest.
        Assert.True(V2.TryComputeOwnerRequestSha256(Command(i), out var owner));
        // The agent digest is taken over the command that already carries the owner digest, so the
        // two must be computed in this order.
        Assert.True(V2.TryComputeAgentCommandSha256(Command(i, owner), out var agent));
        return Command(i, owner, agent);
    }

    /// <summary>
    /// Times are seconds after Issued: by default admitted at +1 and stored at +2, both inside the
    /// 20 second deadline. The new client id is random unless a test passes one.
    /// </summary>
    private static ProtocolReplacementStoredV2 Stored(ProtocolReplacementCommandV2 command, double admitted = 1, double stored = 2, Guid? newClient = null) => new()
    {
        V = 2, Scope = command.Scope, NewClientInstanceId = newClient ?? Guid.NewGuid(), StoredRevision = "rev-2", CandidateSha256 = Hex,
        CommitAdmittedAtUtc = Issued.AddSeconds(admitted), StoredAtUtc = Issued.AddSeconds(stored)
    };

    /// <summary>
    /// Issued one second before Now, that is Issued+2. With the default window the deadline is
    /// Issued+7.
    /// </summary>
    private static ProtocolReplacementRecoveryQueryV2 Query(ProtocolReplacementScopeV2 scope, ProtocolReplacementStoredV2? stored = null, double window = 5, Guid? queryId = null)
    {
        var issued = Now.AddSeconds(-1);
        return new()
        {
            V = 2, QueryId = queryId ?? Guid.CreateVersion7(issued), IssuedAtUtc = issued, DeadlineUtc = issued.AddSeconds(window),
            Scope = scope, RecoveryCredential = Credential, Stored = stored
        };
    }

    /// <summary>
    /// Defaults to a TCP projection with a visible loopback backend, which passes
    /// IsValidProjection. The parameters let single rules be broken.
    /// </summary>
    private static ProtocolReplacementProjectionV2 Projection(SessionProtocol protocol = SessionProtocol.Tcp, int max = 5, bool redacted = false, string? backend = "127.0.0.1:22", string revision = "rev-1") => new()
    {
        V = 2, HostInstanceId = Guid.NewGuid(), RunId = Guid.NewGuid(), Revision = revision, Protocol = protocol,
        BackendRedacted = redacted, Backend = backend, MaxConcurrentTcpConnections = max
    };

    [Fact]
    public async Task CreatedCommandIsValidAlsoAfterATunnelControlRoundTrip()
    {
        // The true argument is the negotiation flag. Every check here needs it set.
        var envelope = Control.CreateCommand(Signed(Ids.Create()));
        Assert.True(Control.IsValid(envelope, true, out _));

        using var stream = new MemoryStream();
        await stream.WriteTunnelFrameAsync(TunnelFrameFactory.CreateTunnelControlFrame(Guid.NewGuid(), envelope));
        // Rewinds the stream so the read starts at the frame just written.
        stream.Position = 0;
        var frame = await stream.ReadTunnelFrameAsync();

        // The envelope must survive encoding and decoding with its agent digest intact, and still
        // validate.
        Assert.True(TunnelFrameFactory.TryReadControlEnvelope(frame, out var read));
        Assert.True(Control.IsValid(read!, true, out var reason));
        Assert.Null(reason);
        Assert.Equal(envelope.ProtocolReplacementCommandV2!.Scope!.AgentCommandSha256, read!.ProtocolReplacementCommandV2!.Scope!.AgentCommandSha256);
    }

    [Fact]
    public void ReadReportsAndStoredReportsAreValid()
    {
        var ids = Ids.Create();
        // The read query is issued one second after the original command, with a ten second
        // deadline.
        var readIssued = Issued.AddSeconds(1);
        var query = new ControlEnvelope
        {
            Op = Control.OpRead, CommandId = Guid.CreateVersion7(readIssued), LicenseId = ids.License, TunnelId = ids.Old,
            ExpectedClientInstanceId = ids.Client, IssuedBy = "cabinet", IssuedAtUtc = readIssued, DeadlineUtc = readIssued.AddSeconds(10),
            ProtocolReplacementReadV2 = new() { V = 2, OriginalCommandId = ids.Command, OriginalIssuedAtUtc = Issued, OriginalDeadlineUtc = Issued.AddSeconds(20) }
        };
        Assert.True(Control.IsValid(query, true, out _));

        // A projection makes the report "available" and a null one makes it "unavailable". Both
        // results are valid envelopes.
        var available = Control.CreateReadReport(query, Projection());
        Assert.Equal("available", available.ProtocolReplacementReadResultV2!.Availability);
        Assert.True(Control.IsValid(available, true, out _));
        var unavailable = Control.CreateReadReport(query, null);
        Assert.Equal("unavailable", unavailable.ProtocolReplacementReadResultV2!.Availability);
        Assert.True(Control.IsValid(unavailable, true, out _));

        var stored = Control.CreateStoredReport(Stored(Signed(ids)));
        Assert.True(Control.IsValid(stored, true, out _));
        // The stored report is addressed to the old tunnel.
        Assert.Equal(ids.Old, stored.TunnelId);
    }

    [Fact]
    public void InvalidInputThrowsArgumentException()
    {
        var ids = Ids.Create();
        var command = Signed(ids);
        // The command lacks both digests, so CreateCommand throws.
        Assert.Throws<ArgumentException>(() => Control.CreateCommand(Command(ids)));
        // A command envelope is not a read query, so a read report cannot be built from it.
        Assert.Throws<ArgumentException>(() => Control.CreateReadReport(Control.CreateCommand(command), null));
        var noStoredAt = Stored(command);
        // The same record without StoredAtUtc is refused.
        Assert.Throws<ArgumentException>(() => Control.CreateStoredReport(new ProtocolReplacementStoredV2
        {
            V = 2, Scope = noStoredAt.Scope, NewClientInstanceId = noStoredAt.NewClientInstanceId, StoredRevision = "rev-2",
            CandidateSha256 = Hex, CommitAdmittedAtUtc = noStoredAt.CommitAdmittedAtUtc
        }));
    }

    [Fact]
    public void EnvelopeIsRefusedWithTwoCarriersAWrongHeaderOrWithoutNegotiation()
    {
        var command = Signed(Ids.Create());
        var valid = Control.CreateCommand(command);
        // Rebuilds the valid envelope field by field, so that only the tunnel id or a second
        // carrier differs.
        ControlEnvelope Copy(Guid tunnelId, ProtocolReplacementStoredV2? stored) => new()
        {
            Op = valid.Op, CommandId = valid.CommandId, LicenseId = valid.LicenseId, TunnelId = tunnelId,
            ExpectedClientInstanceId = valid.ExpectedClientInstanceId, IssuedBy = valid.IssuedBy, IssuedAtUtc = valid.IssuedAtUtc,
            DeadlineUtc = valid.DeadlineUtc, ProtocolReplacementCommandV2 = command, ProtocolReplacementStoredV2 = stored
        };

        Assert.True(Control.IsValid(Copy(valid.TunnelId, null), true, out _));
        var twoCarriers = Copy(valid.TunnelId, Stored(command));
        // HasCarrier still sees a carrier, but carrying both a command and a stored record fails
        // IsValid with the generic reason code.
        Assert.True(Control.HasCarrier(twoCarriers));
        Assert.False(Control.IsValid(twoCarriers, true, out var reason));
        Assert.Equal("INVALID_PROTOCOL_REPLACEMENT_CONTROL", reason);
        // An envelope addressed to the new tunnel instead of the old one is refused.
        Assert.False(Control.IsValid(Copy(command.Scope!.NewTunnelId!.Value, null), true, out _));
        Assert.False(Control.IsValid(valid, false, out _));
    }

    [Fact]
    public void ProjectionDigestIsUppercaseHexAndFollowsTheProjection()
    {
        var projection = Projection();

        // Computing the digest twice gives the same value, and changing only the revision changes
        // it.
        Assert.True(Control.TryComputeProjectionSha256(projection, out var digest));
        Assert.Matches("^[0-9A-F]{64}$", digest);
        Assert.True(Control.TryComputeProjectionSha256(projection, out var again));
        Assert.Equal(digest, again);
        var changed = new ProtocolReplacementProjectionV2
        {
            V = 2, HostInstanceId = projection.HostInstanceId, RunId = projection.RunId, Revision = "rev-2", Protocol = SessionProtocol.Tcp,
            BackendRedacted = false, Backend = projection.Backend, MaxConcurrentTcpConnections = 5
        };
        Assert.True(Control.TryComputeProjectionSha256(changed, out var other));
        Assert.NotEqual(digest, other);
        // A TCP projection with a null backend and no redaction has no digest.
        Assert.False(Control.TryComputeProjectionSha256(Projection(backend: null), out var none));
        Assert.Equal("", none);
    }

    [Fact]
    public void OwnerThenAgentDigestMakeTheCommandValidAndAChangedFieldBreaksIt()
    {
        var ids = Ids.Create();
        var signed = Signed(ids);
        // Passing false as the negotiation flag makes a correctly signed command fail.
        Assert.True(V2.IsValidCommand(signed, true));
        Assert.False(V2.IsValidCommand(signed, false));

        var scope = signed.Scope!;
        // Reuses the old digests with a changed backend. The digests no longer match, so the
        // command is invalid and no agent digest can be computed from it.
        var tampered = Command(ids, scope.OwnerRequestSha256, scope.AgentCommandSha256, backend: "127.0.0.1:2222");
        Assert.False(V2.IsValidCommand(tampered, true));
        Assert.False(V2.TryComputeAgentCommandSha256(tampered, out _));
        // A lowercase owner digest with a wrong agent digest fails. Lowercasing both real digests
        // passes, so digests are compared without regard to case.
        Assert.False(V2.IsValidCommand(Command(ids, scope.OwnerRequestSha256!.ToLowerInvariant(), Hex), true));
        Assert.True(V2.IsValidCommand(Command(ids, scope.OwnerRequestSha256.ToLowerInvariant(), scope.AgentCommandSha256!.ToLowerInvariant()), true));
    }

    [Theory]
    [InlineData(1, 2, 3, true)]
    [InlineData(-5, 2, 3, true)]
    [InlineData(-5.001, 2, 3, false)]
    [InlineData(20, 21, 21, false)]
    [InlineData(2, 1, 3, false)]
    [InlineData(1, 8.001, 3, false)]
    public void StoredTimeRules(double admitted, double stored, double now, bool valid)
    {
        // Admitted at Issued+admitted, stored at Issued+stored, checked at Issued+now. Admission
        // may be up to 5 s before Issued, but 5.001 s is refused. Storing before admission is
        // refused. Admission at the +20 deadline with storage at +21 is refused. Storage 5.001 s
        // after now is refused.
        var record = Stored(Signed(Ids.Create()), admitted, stored);

        Assert.Equal(valid, V2.IsValidStored(record, Issued.AddSeconds(now)));
    }

    [Fact]
    public void StoredNeedsANewClientInstance()
    {
        var ids = Ids.Create();
        // The new client instance must differ from the scope's original client id.
        Assert.False(V2.IsValidStored(Stored(Signed(ids), newClient: ids.Client), Now));
    }

    [Fact]
    public void RecoveryQueryRules()
    {
        var command = Signed(Ids.Create());
        var scope = command.Scope!;
        var stored = Stored(command);

        // A query with or without a matching stored record is valid.
        Assert.True(V2.IsValidRecoveryQuery(Query(scope), true, Now));
        Assert.True(V2.IsValidRecoveryQuery(Query(scope, stored), true, Now));
        // Refused cases: a false negotiation flag, a query id equal to the command id, and a
        // window of 10.001 s.
        Assert.False(V2.IsValidRecoveryQuery(Query(scope), false, Now));
        Assert.False(V2.IsValidRecoveryQuery(Query(scope, queryId: scope.CommandId), true, Now));
        Assert.False(V2.IsValidRecoveryQuery(Query(scope, window: 10.001), true, Now));
        // Now+4 is Issued+7, exactly the query deadline, so the query is already refused at its
        // deadline.
        Assert.False(V2.IsValidRecoveryQuery(Query(scope), true, Now.AddSeconds(4)));
        // A stored record from another command's scope does not match the query's scope.
        Assert.False(V2.IsValidRecoveryQuery(Query(scope, Stored(Signed(Ids.Create()))), true, Now));
    }

    [Fact]
    public void ProgressRulesByState()
    {
        var command = Signed(Ids.Create());
        var scope = command.Scope!;
        var stored = Stored(command);
        var query = Query(scope);
        // The stored-fact digest links the materialization and the release back to this stored
        // record.
        Assert.True(V2.TryComputeStoredFactSha256(stored, out var fact));
        var materialization = new ProtocolReplacementMaterializationV2
        {
            V = 2, LicenseId = scope.LicenseId, NewTunnelId = scope.NewTunnelId, Protocol = scope.TargetProtocol, StoredFactSha256 = fact,
            StoredRevision = stored.StoredRevision, CandidateSha256 = stored.CandidateSha256, NewClientInstanceId = stored.NewClientInstanceId,
            AgentCommandSha256 = scope.AgentCommandSha256, ObservedAtUtc = Now
        };
        ProtocolReplacementReleaseV2 Release(string storedFact) => new()
        {
            V = 2, LicenseId = scope.LicenseId, CommandId = scope.CommandId, OldTunnelId = scope.OldTunnelId, NewTunnelId = scope.NewTunnelId,
            StoredFactSha256 = storedFact, RetirementSha256 = Hex, OwnerReceiptSha256 = Hex, ReleaseSha256 = Hex, ReadyGeneration = 1,
            ReadySha256 = Hex, ReleasedAtUtc = Now
        };
        ProtocolReplacementProgressV2 Progress(string state, ProtocolReplacementStoredV2? s = null, ProtocolReplacementMaterializationV2? m = null, ProtocolReplacementReleaseV2? r = null) =>
            new() { V = 2, QueryId = query.QueryId, Scope = scope, State = state, Stored = s, Materialization = m, Release = r };

        // Admitted and RejectedNoCommit carry no stored record. RejectedNoCommit also fails
        // against a query that already holds one.
        Assert.True(V2.IsValidProgress(Progress(V2.Admitted), query, true, Now));
        Assert.False(V2.IsValidProgress(Progress(V2.Admitted, stored), query, true, Now));
        Assert.True(V2.IsValidProgress(Progress(V2.RejectedNoCommit), query, true, Now));
        Assert.False(V2.IsValidProgress(Progress(V2.RejectedNoCommit), Query(scope, stored), true, Now));
        // StoredHeld needs a stored record. When the query holds one, it must be that same record:
        // a fresh record of the same command, with another new client id, is refused.
        Assert.True(V2.IsValidProgress(Progress(V2.StoredHeld, stored), query, true, Now));
        Assert.False(V2.IsValidProgress(Progress(V2.StoredHeld), query, true, Now));
        Assert.False(V2.IsValidProgress(Progress(V2.StoredHeld, Stored(command)), Query(scope, stored), true, Now));
        // CoreMaterialized needs both the stored record and the materialization, and refuses a
        // release.
        Assert.True(V2.IsValidProgress(Progress(V2.CoreMaterialized, stored, materialization), query, true, Now));
        Assert.False(V2.IsValidProgress(Progress(V2.CoreMaterialized, stored), query, true, Now));
        Assert.False(V2.IsValidProgress(Progress(V2.CoreMaterialized, stored, materialization, Release(fact)), query, true, Now));
        // Released passes only with allowReleased. It also needs a release whose stored-fact
        // digest matches the stored record.
        Assert.False(V2.IsValidProgress(Progress(V2.Released, stored, materialization, Release(fact)), query, true, Now));
        Assert.True(V2.IsValidProgress(Progress(V2.Released, stored, materialization, Release(fact)), query, true, Now, allowReleased: true));
        Assert.False(V2.IsValidProgress(Progress(V2.Released, stored, materialization, Release(Hex)), query, true, Now, allowReleased: true));
        // An unknown state name is refused.
        Assert.False(V2.IsValidProgress(Progress("done"), query, true, Now));
    }

    [Fact]
    public void ProjectionRules()
    {
        Assert.True(V2.IsValidProjection(Projection()));
        // An HTTP projection is valid only with zero TCP connections.
        Assert.True(V2.IsValidProjection(Projection(SessionProtocol.Http, max: 0)));
        Assert.False(V2.IsValidProjection(Projection(SessionProtocol.Http, max: 1)));
        // A redacted projection must have a null backend. A backend with user info is refused.
        Assert.True(V2.IsValidProjection(Projection(redacted: true, backend: null)));
        Assert.False(V2.IsValidProjection(Projection(redacted: true)));
        Assert.False(V2.IsValidProjection(Projection(backend: "user@127.0.0.1:22")));
    }
}
