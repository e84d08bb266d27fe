/*
 * Defines the closed string sets that ControlEnvelope fields may take and checks an envelope
 * against them. Every set compares ordinally, so a match must be exact and case-sensitive: "Start"
 * is not "start". IsValid runs its checks in a fixed order and reports only the first failure it
 * meets. Op must be present, while DesiredState, IssuedBy and Result are checked only when they
 * are not null.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

/// <summary>
/// Closed-form vocabularies for the <c>ControlEnvelope</c> wire format.
/// </summary>
public static class ControlVocabulary
{
    /// <summary>
    /// Op names. Start, stop, restart and query-status travel cabinet to client, and ack and
    /// status-report travel back, as grouped in DownstreamOps and UpstreamOps below.
    /// </summary>
    public const string OpStart = "start";
    public const string OpStop = "stop";
    public const string OpRestart = "restart";
    public const string OpQueryStatus = "query-status";
    public const string OpAck = "ack";
    public const string OpStatusReport = "status-report";

    /// <summary>
    /// Outcomes an envelope may carry in its Result field. IsValid checks them against Results.
    /// </summary>
    public const string ResultApplied = "applied";
    public const string ResultRejected = "rejected";
    public const string ResultAlreadyInState = "already-in-state";
    public const string ResultUnsupported = "unsupported";

    /// <summary>
    /// The only two values a desired tunnel state may hold, matching DesiredStates.
    /// </summary>
    public const string StateRunning = "running";
    public const string StateStopped = "stopped";

    /// <summary>
    /// Origins accepted in an envelope's IssuedBy field, matching Issuers.
    /// </summary>
    public const string IssuerCabinet = "cabinet";
    public const string IssuerCli = "cli";
    public const string IssuerDocker = "docker";
    public const string IssuerWizard = "wizard";
    public const string IssuerReconcile = "reconcile";

    /// <summary>Downstream op set (cabinet → client).</summary>
    public static readonly IReadOnlySet<string> DownstreamOps =
        new HashSet<string>(StringComparer.Ordinal) { OpStart, OpStop, OpRestart, OpQueryStatus };

    /// <summary>Upstream op set (client → cabinet).</summary>
    public static readonly IReadOnlySet<string> UpstreamOps =
        new HashSet<string>(StringComparer.Ordinal) { OpAck, OpStatusReport };

    /// <summary>Combined op set for envelope validation.</summary>
    public static readonly IReadOnlySet<string> Ops =
        new HashSet<string>(StringComparer.Ordinal) { OpStart, OpStop, OpRestart, OpQueryStatus, OpAck, OpStatusReport };

    /// <summary>
    /// Set used by IsKnownResult, and through it by IsValid for a non-null Result.
    /// </summary>
    public static readonly IReadOnlySet<string> Results =
        new HashSet<string>(StringComparer.Ordinal) { ResultApplied, ResultRejected, ResultAlreadyInState, ResultUnsupported };

    public static readonly IReadOnlySet<string> DesiredStates =
        new HashSet<string>(StringComparer.Ordinal) { StateRunning, StateStopped };

    public static readonly IReadOnlySet<string> Issuers =
        new HashSet<string>(StringComparer.Ordinal) { IssuerCabinet, IssuerCli, IssuerDocker, IssuerWizard, IssuerReconcile };

    /// <summary>
    /// A null value is unknown rather than an error. Lookup is against the combined Ops set, so a
    /// known op passes whichever direction it travels.
    /// </summary>
    public static bool IsKnownOp(string? value) => value is not null && Ops.Contains(value);

    public static bool IsKnownResult(string? value) => value is not null && Results.Contains(value);

    public static bool IsKnownDesiredState(string? value) => value is not null && DesiredStates.Contains(value);

    public static bool IsKnownIssuer(string? value) => value is not null && Issuers.Contains(value);

    /// <summary>
    /// Validates every field on an envelope against the vocabularies above.
    /// Returns <c>false</c> and writes a diagnostic to <paramref name="reason"/>
    /// when the envelope is unknown or otherwise unusable.
    /// </summary>
    public static bool IsValid(ControlEnvelope? envelope, out string reason)
    {
        // A null envelope fails first, so the checks below can read its fields.
        if (envelope is null)
        {
            reason = "envelope is null";
            return false;
        }

        // The version must equal CurrentVersion exactly, so older and newer envelopes alike are
        // rejected.
        if (envelope.V != ControlEnvelope.CurrentVersion)
        {
            reason = $"unsupported envelope version {envelope.V}";
            return false;
        }

        // Op is required. A null Op fails here, because IsKnownOp treats null as unknown.
        if (!IsKnownOp(envelope.Op))
        {
            reason = $"unknown op '{envelope.Op}'";
            return false;
        }

        // The optional fields below are skipped when null and rejected only when set to a value
        // outside their vocabulary.
        if (envelope.DesiredState is not null && !IsKnownDesiredState(envelope.DesiredState))
        {
            reason = $"unknown desiredState '{envelope.DesiredState}'";
            return false;
        }

        if (envelope.IssuedBy is not null && !IsKnownIssuer(envelope.IssuedBy))
        {
            reason = $"unknown issuedBy '{envelope.IssuedBy}'";
            return false;
        }

        if (envelope.Result is not null && !IsKnownResult(envelope.Result))
        {
            reason = $"unknown result '{envelope.Result}'";
            return false;
        }

        // On success the out reason is the empty string, so callers can rely on it not being null.
        reason = string.Empty;
        return true;
    }
}
