/*
 * Tests envelope validation at three levels: the base ControlVocabulary, the remote configuration
 * write profile (configure and report) and the read profile (read and report). It also tests the
 * agent command digest. The Remote, Payload and Receipt helpers build envelopes that pass the
 * write profile by default, so each case changes one thing and checks the verdict.
 */
using Brarotec.TunnelServer.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

namespace Brarotec.Tests;

public class ControlEnvelopeTests
{
    /// <summary>
    /// The issue time is truncated to whole milliseconds, because a version-7 GUID stores a
    /// millisecond Unix timestamp. A command id made from this value then carries exactly
    /// IssuedAtUtc, and the tests show that a 1 ms difference is refused.
    /// </summary>
    private static readonly DateTimeOffset Issued =
        DateTimeOffset.FromUnixTimeMilliseconds(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

    /// <summary>
    /// Defaults: TCP, a limit of 10 connections, a loopback backend and expected revision "rev-1".
    /// </summary>
    private static RemoteConfigurationPayload Payload(SessionProtocol protocol = SessionProtocol.Tcp, int? max = 10, string backend = "127.0.0.1:8080") =>
        new() { V = 1, ExpectedRevision = "rev-1", Backend = backend, Protocol = protocol, MaxConcurrentTcpConnections = max };

    /// <summary>
    /// Unless overridden, the command id is a version-7 GUID for the issue time and the deadline is
    /// 20 seconds after issue.
    /// </summary>
    private static ControlEnvelope Remote(
        string op, RemoteConfigurationPayload? configuration = null, RemoteConfigurationReceipt? receipt = null,
        RemoteConfigurationRead? read = null, RemoteConfigurationReadResult? result = null,
        Guid? commandId = null, double deadlineSeconds = 20) => new()
        {
            Op = op, CommandId = commandId ?? Guid.CreateVersion7(Issued), LicenseId = Guid.NewGuid(), TunnelId = Guid.NewGuid(),
            ExpectedClientInstanceId = Guid.NewGuid(), IssuedBy = "cabinet", IssuedAtUtc = Issued,
            DeadlineUtc = Issued.AddSeconds(deadlineSeconds), Configuration = configuration, ConfigurationReceipt = receipt,
            ConfigurationRead = read, ConfigurationReadResult = result
        };

    private static RemoteConfigurationReceipt Receipt(string state, string? revision, string? reasonCode) =>
        new() { V = 1, State = state, Revision = revision, ReasonCode = reasonCode };

    [Fact]
    public void ValidStartEnvelopePassesAndNullIsRefused()
    {
        var start = new ControlEnvelope
        {
            Op = ControlVocabulary.OpStart, CommandId = Guid.NewGuid(), DesiredState = ControlVocabulary.StateRunning,
            IssuedBy = ControlVocabulary.IssuerCabinet
        };

        Assert.True(ControlVocabulary.IsValid(start, out var reason));
        // A valid envelope gives an empty reason, not null.
        Assert.Equal(string.Empty, reason);
        Assert.False(ControlVocabulary.IsValid(null, out reason));
        Assert.Equal("envelope is null", reason);
    }

    /// <summary>
    /// Fields are checked in the order version, op, desiredState, issuedBy, result, and only the
    /// first bad one is reported. The op "Start" is named before the bogus state, and issuer
    /// "nobody" is named before result "maybe".
    /// </summary>
    [Theory]
    [InlineData(2, "start", null, null, null, "unsupported envelope version 2")]
    [InlineData(1, "Start", "bogus", null, null, "unknown op 'Start'")]
    [InlineData(1, "stop", "paused", "nobody", null, "unknown desiredState 'paused'")]
    [InlineData(1, "ack", null, "nobody", "maybe", "unknown issuedBy 'nobody'")]
    [InlineData(1, "ack", null, "cli", "maybe", "unknown result 'maybe'")]
    public void ControlVocabularyGivesTheFirstBadField(int v, string op, string? state, string? issuer, string? result, string expected)
    {
        var envelope = new ControlEnvelope { V = v, Op = op, DesiredState = state, IssuedBy = issuer, Result = result };

        Assert.False(ControlVocabulary.IsValid(envelope, out var reason));
        Assert.Equal(expected, reason);
    }

    [Fact]
    public void ConfigureAndReportEnvelopesAreValidAndDigestFollowsConfiguration()
    {
        var configure = Remote(RemoteConfigurationVocabulary.OpConfigure, Payload());
        var report = Remote(RemoteConfigurationVocabulary.OpReport, receipt: Receipt("applied", "rev-2", null));

        // The boolean argument must be true; with false the same envelope is refused with a
        // generic reason.
        Assert.True(RemoteConfigurationVocabulary.IsValid(configure, true, out var reason));
        Assert.Equal(string.Empty, reason);
        Assert.True(RemoteConfigurationVocabulary.IsValid(report, true, out _));

        // The digest is 64 upper-case hex characters.
        Assert.True(RemoteConfigurationVocabulary.TryComputeAgentCommandDigestV1(configure, out var digest));
        Assert.Matches("^[0-9A-F]{64}$", digest);
        // Same command id, different backend: the digests differ, so the configuration is part of
        // what is digested.
        var other = Remote(RemoteConfigurationVocabulary.OpConfigure, Payload(backend: "127.0.0.1:9090"), commandId: configure.CommandId);
        Assert.True(RemoteConfigurationVocabulary.TryComputeAgentCommandDigestV1(other, out var otherDigest));
        Assert.NotEqual(digest, otherDigest);
        // Report envelopes have no digest; the method returns false with an empty string.
        Assert.False(RemoteConfigurationVocabulary.TryComputeAgentCommandDigestV1(report, out var none));
        Assert.Equal(string.Empty, none);
    }

    [Fact]
    public void RemoteConfigurationRefusesBadEnvelopes()
    {
        const string configure = RemoteConfigurationVocabulary.OpConfigure;
        Assert.False(RemoteConfigurationVocabulary.IsValid(Remote(configure, Payload()), false, out var reason));
        Assert.Equal("invalid remote configuration envelope", reason);
        // HTTP is refused and UDP accepted; the connection limit must be present.
        Assert.False(RemoteConfigurationVocabulary.IsValid(Remote(configure, Payload(SessionProtocol.Http)), true, out _));
        Assert.True(RemoteConfigurationVocabulary.IsValid(Remote(configure, Payload(SessionProtocol.Udp)), true, out _));
        Assert.False(RemoteConfigurationVocabulary.IsValid(Remote(configure, Payload(max: null)), true, out _));
        // The deadline may be at most 30 seconds after issue: 30 passes, and 30.001 fails.
        Assert.True(RemoteConfigurationVocabulary.IsValid(Remote(configure, Payload(), deadlineSeconds: 30), true, out _));
        Assert.False(RemoteConfigurationVocabulary.IsValid(Remote(configure, Payload(), deadlineSeconds: 30.001), true, out _));
        // A random version-4 id fails, and so does a version-7 id stamped 1 ms after the issue
        // time.
        Assert.False(RemoteConfigurationVocabulary.IsValid(Remote(configure, Payload(), commandId: Guid.NewGuid()), true, out _));
        Assert.False(RemoteConfigurationVocabulary.IsValid(
            Remote(configure, Payload(), commandId: Guid.CreateVersion7(Issued.AddMilliseconds(1))), true, out _));
        // A configure envelope may not also carry a read section.
        Assert.False(RemoteConfigurationVocabulary.IsValid(
            Remote(configure, Payload(), read: new RemoteConfigurationRead { V = 1, Kind = "projection" }), true, out _));
    }

    /// <summary>
    /// From the rows: stored and applied need a revision and no reason code, and the revision may
    /// not contain a newline. Rejected needs revision_conflict, failed needs a revision with
    /// reconnect_failed, and unknown needs outcome_unknown. The states reconnecting and done are
    /// refused.
    /// </summary>
    [Theory]
    [InlineData("stored", "rev-1", null, true)]
    [InlineData("reconnecting", null, null, false)]
    [InlineData("applied", "rev-1", "expired", false)]
    [InlineData("applied", "rev\n1", null, false)]
    [InlineData("rejected", null, "revision_conflict", true)]
    [InlineData("rejected", null, "reconnect_failed", false)]
    [InlineData("rejected", null, "expired", false)]
    [InlineData("failed", "rev-1", "reconnect_failed", true)]
    [InlineData("failed", null, "reconnect_failed", false)]
    [InlineData("unknown", null, "outcome_unknown", true)]
    [InlineData("unknown", null, "invalid_configuration", false)]
    [InlineData("done", "rev-1", null, false)]
    public void ReceiptStateRules(string state, string? revision, string? reasonCode, bool valid)
    {
        var report = Remote(RemoteConfigurationVocabulary.OpReport, receipt: Receipt(state, revision, reasonCode));

        Assert.Equal(valid, RemoteConfigurationVocabulary.IsValid(report, true, out _));
    }

    [Fact]
    public void ConfigurationReadProfileAcceptsReadsAndReports()
    {
        const string read = RemoteConfigurationReadVocabulary.OpRead, report = RemoteConfigurationReadVocabulary.OpReport;
        // The earlier command the read refers to was stamped 60 seconds before this envelope.
        var original = Guid.CreateVersion7(Issued.AddSeconds(-60));
        // The backend is marked redacted and left empty, as a valid projection report needs.
        var projection = new RemoteConfigurationProjection
        {
            V = 1, Revision = "rev-1", Protocol = SessionProtocol.Tcp, BackendRedacted = true, MaxConcurrentTcpConnections = 0
        };
        bool Valid(ControlEnvelope e) => RemoteConfigurationReadVocabulary.IsValid(e, true, out _);

        // Projection reads carry no original id, while receipt reads need one, and a random
        // non-version-7 id fails.
        Assert.True(Valid(Remote(read, read: new RemoteConfigurationRead { V = 1, Kind = "projection" })));
        Assert.True(Valid(Remote(read, read: new RemoteConfigurationRead { V = 1, Kind = "receipt", OriginalCommandId = original })));
        Assert.False(Valid(Remote(read, read: new RemoteConfigurationRead { V = 1, Kind = "projection", OriginalCommandId = original })));
        Assert.False(Valid(Remote(read, read: new RemoteConfigurationRead { V = 1, Kind = "receipt", OriginalCommandId = Guid.NewGuid() })));

        Assert.True(Valid(Remote(report, result: new RemoteConfigurationReadResult
        {
            V = 1, Kind = "projection", Availability = "available", Projection = projection
        })));
        // A projection marked redacted that still holds a backend is refused.
        Assert.False(Valid(Remote(report, result: new RemoteConfigurationReadResult
        {
            V = 1, Kind = "projection", Availability = "available",
            Projection = new RemoteConfigurationProjection { V = 1, Revision = "rev-1", Protocol = SessionProtocol.Tcp, BackendRedacted = true, Backend = "127.0.0.1:22", MaxConcurrentTcpConnections = 0 }
        })));
        // An available receipt result carries the original ids, a 64-character digest and a valid
        // receipt.
        Assert.True(Valid(Remote(report, result: new RemoteConfigurationReadResult
        {
            V = 1, Kind = "receipt", Availability = "available", OriginalCommandId = original, OriginalSessionId = Guid.NewGuid(),
            CommandDigest = new string('a', 64), Receipt = Receipt("stored", "rev-1", null)
        })));
        // When availability is unknown, the original id alone is enough.
        Assert.True(Valid(Remote(report, result: new RemoteConfigurationReadResult { V = 1, Kind = "receipt", Availability = "unknown", OriginalCommandId = original })));
        // A projection result marked unavailable may not carry a projection.
        Assert.False(Valid(Remote(report, result: new RemoteConfigurationReadResult
        {
            V = 1, Kind = "projection", Availability = "unavailable", Projection = projection
        })));
    }

    [Fact]
    public void ConfigurationReadProfileRefusesTheWriteProfile()
    {
        var read = new RemoteConfigurationRead { V = 1, Kind = "projection" };

        // The read profile refuses an envelope carrying a write payload with a generic reason. It
        // also refuses the configure op and a false flag.
        Assert.False(RemoteConfigurationReadVocabulary.IsValid(
            Remote(RemoteConfigurationReadVocabulary.OpRead, Payload(), read: read), true, out var reason));
        Assert.Equal("invalid configuration read envelope", reason);
        Assert.False(RemoteConfigurationReadVocabulary.IsValid(Remote(RemoteConfigurationVocabulary.OpConfigure, Payload()), true, out _));
        Assert.False(RemoteConfigurationReadVocabulary.IsValid(Remote(RemoteConfigurationReadVocabulary.OpRead, read: read), false, out _));
    }
}
