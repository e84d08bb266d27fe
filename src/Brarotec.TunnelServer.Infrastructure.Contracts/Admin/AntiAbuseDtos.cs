using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Brarotec.TunnelServer.Infrastructure.Contracts.AntiAbuse;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Admin;

#region POST /admin/anti-abuse/dedup-hwid

/// <summary>
/// Body of <c>POST /admin/anti-abuse/dedup-hwid</c>. The endpoint is always
/// preceded by a ladder-criterion-3 sign-off (spec §4.2) — there is no
/// "I didn't mean to" mode; callers either commit or the endpoint runs in
/// dry-run mode (default).
/// </summary>
/// <param name="Commit">
/// <c>false</c> (default) — return the dedup shape without claiming anything.
/// <c>true</c> — for each hardware group with ≥ 2 licenses, claim every
/// <see cref="Tiers.AccountTier.Free"/> license in the group (null
/// <c>claimed_by_account_id</c>), with tie-break-by-creation-date.
/// </param>
/// <param name="MaxHardwareGroups">
/// Cap on how many hardware groups to process in this call. The whole-DB
/// dedup pass is O(N) on shared licenses — for a large workload
/// running it inside a 5-minute admin HTTP timeout is unsafe. The endpoint
/// walks groups in <c>thumbprint_prefix</c> ASC order, processes at most
/// <c>MaxHardwareGroups</c>, and returns the resume key in
/// <see cref="DedupHwidGroupSummary.HardwarePrefix"/> so the
/// next call can continue. Negative or 0 = uncapped (admin acknowledges).
/// </param>
public sealed class DedupHwidBindingsRequest
{
    /// <summary>
    /// Defaults to false, so omitting the field gives a dry run.
    /// </summary>
    public bool Commit { get; init; }
    /// <summary>
    /// Documented rule: 0 and negative values are uncapped, so a cap must be at least 1 to limit
    /// the call. A partial pass is signalled by HardwareGroupsTargeted being below
    /// HardwareGroupsTotal.
    /// </summary>
    public int? MaxHardwareGroups { get; init; }
}

/// <summary>
/// Response from <c>POST /admin/anti-abuse/dedup-hwid</c>. Per spec §4.2 the
/// dry-run shape must be in the response body — server-log-only output is
/// not enough; the sign-off records the body, so the body must be
/// re-generatable too.
/// </summary>
public sealed class DedupHwidBindingsResponse
{
    /// <summary><c>true</c> if the SQL ran with <c>commit=true</c>; <c>false</c> for dry-run.</summary>
    public required bool Committed { get; init; }

    /// <summary>
    /// Total hardware groups (across every non-NULL
    /// <c>account_tier_source_hardware_thumbprint</c>) BEFORE the cap.
    /// </summary>
    public required int HardwareGroupsTotal { get; init; }

    /// <summary>
    /// How many hardware groups this call processed. <c>HardwareGroupsTargeted &lt;
    /// HardwareGroupsTotal</c> means the response is a partial pass; the admin
    /// re-calls and picks up the next slice by <c>thumbprint_prefix</c>
    /// ordering, since the already-dedup'd groups are skipped by the
    /// <c>HAVING back_count &gt;= 2</c> constraint and only the unprocessed ones match.
    /// </summary>
    public required int HardwareGroupsTargeted { get; init; }

    /// <summary>Total Free licenses newly unbound (sum of <c>Groups[*].UnboundFreeLicenseIds.Count</c>).</summary>
    public required int FreeBindingsUnbound { get; init; }

    /// <summary>
    /// Hardware-prefix preview rows (first 12 chars + record_count + record_id_list)
    /// per spec §4.2 dry-run sign-off requirement. Bounded to the processed
    /// slice — server caps this at 500 entries even on a 1000-group call so
    /// the JSON body stays under ~50KB.
    /// </summary>
    public required IReadOnlyList<DedupHwidGroupSummary> Groups { get; init; }
}

/// <summary>One hardware-group summary row in the dedup response.</summary>
public sealed class DedupHwidGroupSummary
{
    /// <summary>
    /// First 12 chars of the hardware thumbprint — enough to be unique
    /// in shared installs but not exposing the full identifier.
    /// </summary>
    public required string HardwarePrefix { get; init; }

    /// <summary>The kept license's tier ("Pro"/"Corp") — same for every license in the group.</summary>
    public required string KeptTier { get; init; }

    /// <summary>
    /// IDs of the Free licenses unbound by this pass (limited to first 500
    /// per group; if a group has more, the kept ID + first N covers what
    /// the operator needs to verify).
    /// </summary>
    public required IReadOnlyList<Guid> UnboundFreeLicenseIds { get; init; }
}

#endregion

#region POST /admin/sessions/force-close

/// <summary>
/// Body of <c>POST /admin/sessions/force-close</c>. Server walks its
/// in-memory session registry filtered by either
/// <see cref="SessionIds"/> (precise list) or
/// <see cref="HardwareThumbprints"/> (any session of these licenses) and
/// terminates each match.
/// </summary>
/// <param name="SessionIds">
/// Server-assigned session GUIDs (the GUID portion of <c>S-…</c> ids per
/// <c>SessionRegistry</c>). When both <see cref="SessionIds"/> and
/// <see cref="HardwareThumbprints"/> are non-null, the wire-level union
/// applies — sessions matching EITHER filter are closed.
/// </param>
/// <param name="HardwareThumbprints">
/// Hardware-fingerprint hex strings (64 chars) — close every session
/// currently bound to any license whose stored thumbprint matches.
/// </param>
/// <param name="Reason">
/// Operator note. Logged server-side at <c>[ADMIN]</c> level. Optional.
/// </param>
public sealed class ForceCloseSessionsRequest
{
    /// <summary>
    /// Maximum sessions targeted in a single call. A slow, low-MTU link
    /// can't deliver a 7k+ JSON body inside any HTTP timeout — chunk
    /// client-side. 100 per call keeps end-to-end time to seconds.
    /// </summary>
    public const int MaxSessionsPerCall = 100;

    /// <summary>
    /// Matches from both lists are unioned, so a session found by either filter is closed.
    /// MaxSessionsPerCall bounds the sessions targeted per call, so larger sets must be chunked by
    /// the caller.
    /// </summary>
    public List<Guid>?   SessionIds         { get; init; }
    /// <summary>
    /// Expected to be 64-character hex strings. One thumbprint can match several licenses'
    /// sessions, so results may outnumber submitted identifiers.
    /// </summary>
    public List<string>? HardwareThumbprints { get; init; }
    /// <summary>
    /// Logged only; it does not affect which sessions are closed.
    /// </summary>
    public string?       Reason             { get; init; }
}

/// <summary>Per-session outcome on a force-close call.</summary>
public sealed class ForceCloseSessionResult
{
    /// <summary>Identifier the caller submitted (S-id, GUID-as-string, or thumbprint).</summary>
    public required string Identifier { get; init; }

    /// <summary>
    /// Outcome. "Closed" = session was found + termination signal sent;
    /// "NotFound" = no active session matches; "AlreadyClosed" = session
    /// was found but already in terminal state; "Failed" = exception during
    /// closure (logged server-side, message in <see cref="Detail"/>).
    /// </summary>
    public required ForceCloseStatus Status { get; init; }

    /// <summary>Optional human-readable detail (populated for Failed status).</summary>
    public string? Detail { get; init; }
}

/// <summary>
/// Response shape for force-close-all.
/// </summary>
public sealed class ForceCloseSessionsResponse
{
    /// <summary>
    /// Each Results entry carries one ForceCloseStatus. The counters below correspond to the
    /// Closed, NotFound, AlreadyClosed and Failed outcomes.
    /// </summary>
    public required int TotalRequested   { get; init; }
    public required int ClosedCount      { get; init; }
    public required int NotFoundCount    { get; init; }
    public required int AlreadyClosedCount { get; init; }
    public required int FailedCount      { get; init; }
    public required IReadOnlyList<ForceCloseSessionResult> Results { get; init; }
}

#endregion

#region /admin/port-quarantines

/// <summary>
/// Row shape of <c>GET /admin/port-quarantines</c> entries — names the active,
/// non-expired <c>zero_port_quarantines</c> rows (the W sanctioned-port
/// emergency-abuse path of the ReadHost gate, SECURITY-MODEL §3.4 / §4.4 D7).
/// Listing is narrow-disclosure-safe: it returns re-derivable/hashed subject
/// coordinates and the metadata an operator needs to audit/release a quarantine.
/// </summary>
/// <param name="Port">The quarantined port (the syscall's "sanctioned" trigger).</param>
/// <param name="Reason">Suppression reason — determines the default duration.</param>
/// <param name="CreatedAt">When the quarantine row was created (UTC).</param>
/// <param name="ExpiresAt">
/// When the quarantine expires (UTC). <c>null</c> means "no expiry — stays until
/// an operator removes it" (the <c>PERMANENT_RETIRE</c> reason).
/// </param>
/// <param name="OriginalLicenseId">
/// The subject License id (pre-deletion queryable identifier), or <c>null</c>
/// when the quarantine is hardware-only (pre-cutover NCL row with no resolvable
/// license, or a deletion-cascade quarantine where the License row was hard-
/// deleted before the cascade row was written).
/// </param>
/// <param name="OriginalHardwareThumbprint">
/// Hardware thumbprint bound for a hardware-bound (pre-cutover NCL) subject;
/// <c>null</c> for a License-level quarantine.
/// </param>
/// <param name="IocSource">Optional IoC source-report reference (forensic anchor).</param>
/// <param name="MalwareFamily">Optional malware-family classification tag.</param>
/// <param name="Notes">Optional operator note.</param>
/// <param name="CreatedBy">Creating principal (<c>system:dedup-quarantine</c> for the dedup path, <c>admin:&lt;email&gt;</c> for free-form admin creates).</param>
public sealed class PortQuarantineDto
{
    public required int                                 Port                              { get; init; }
    /// <summary>
    /// The default lifetime comes from QuarantineDurations.GetDuration. For example, a
    /// MalwareConfirmed row created at T expires at T + 365 days.
    /// </summary>
    public required QuarantineReason                    Reason                            { get; init; }
    public required DateTimeOffset                      CreatedAt                         { get; init; }
    /// <summary>
    /// Null only for PermanentRetire, the one reason for which GetDuration returns no duration.
    /// </summary>
    public DateTimeOffset?                              ExpiresAt                         { get; init; }
    /// <summary>
    /// At most one of OriginalLicenseId and OriginalHardwareThumbprint identifies the subject. The
    /// two are documented as mutually exclusive.
    /// </summary>
    public Guid?                                        OriginalLicenseId                 { get; init; }
    public string?                                      OriginalHardwareThumbprint        { get; init; }
    public string?                                      IocSource                         { get; init; }
    public string?                                      MalwareFamily                     { get; init; }
    public string?                                      Notes                             { get; init; }
    /// <summary>
    /// The prefix tells the system dedup path (system:) apart from an attributed admin create
    /// (admin:).
    /// </summary>
    public required string                              CreatedBy                         { get; init; }
}

/// <summary>
/// Body of <c>POST /admin/port-quarantines</c> — admin free-form create path
/// (spec §8.4 SOC2 row 7 third rule: admin-issued quarantines are attributed,
/// NOT silent). Forces an operator to justify a sanctioned-port quarantine in
/// review rather than letting it fly out of the API.
/// </summary>
/// <param name="Port">
/// Loopback port (1..65535). Privileged ports (&lt;1024) are valid — the dedup
/// path quarantines privileged ports and the admin path needs the
/// same coverage for runtime emergency-abuse cases. Port 0 is not — the W gate
/// only fires on non-zero sanctioned-port listens (SECURITY-MODEL §4.4).
/// </param>
/// <param name="Reason">
/// Suppression reason. Structural suppressions (<c>None</c>, <c>LicenseExpired</c>,
/// <c>LicenseDeleted</c>) are reserved for system-emitted rows because they
/// describe client-side license state — admin overriding that obscures the
/// forensic trail. Behavioral/IoC reasons (<c>BehavioralAbuse</c>,
/// <c>AbuseComplaint</c>, <c>ThreatIntelMatch</c>, <c>MalwareConfirmed</c>,
/// <c>PermanentRetire</c>) are the valid admin-free-form set.
/// </param>
/// <param name="OriginalLicenseId">
/// Optional subject License id (portable durable identifier). When set, the
/// gate compares this against the WFP-syscall-bound subject id per spec §4.4
/// D7. The server rejects the request (400) if <see cref="OriginalHardwareThumbprint"/>
/// is also supplied — they are mutually exclusive per the CHECK constraint.
/// Use <c>null</c> here for hardware-only pre-cutover NCL quarantines that
/// have no resolvable license.
/// </param>
/// <param name="OriginalHardwareThumbprint">
/// Optional original hardware thumbprint hex (SHA-256, 64 chars) for pre-
/// cutover NCL quarantines with no resolvable license. The server validates
/// length + hex shape; invalid input rejected with 400. Use <c>null</c> here
/// for License-level quarantines (the expected post-cutover default).
/// </param>
/// <param name="IocSource">Optional IoC source-report reference (e.g. THR ticket id). Forensic linkage for any later review.</param>
/// <param name="MalwareFamily">Optional malware-family classification tag (e.g. "azorult"). Feeds the operator dashboard's family-breakdown panel.</param>
/// <param name="Notes">Optional operator note. Free-form text — never enumerated by automation.</param>
public sealed class CreatePortQuarantineRequest
{
    /// <summary>
    /// Valid range is 1..65535, and privileged ports are allowed. Port 0 is rejected because the
    /// gate never fires on it.
    /// </summary>
    public required int                                 Port                     { get; init; }
    /// <summary>
    /// None, LicenseExpired and LicenseDeleted are reserved for system rows. None could not get a
    /// lifetime anyway, since GetDuration throws for it.
    /// </summary>
    public required QuarantineReason                    Reason                   { get; init; }
    /// <summary>
    /// Supplying this together with OriginalHardwareThumbprint is rejected with 400.
    /// </summary>
    public Guid?                                        OriginalLicenseId        { get; init; }
    /// <summary>
    /// Validated server-side as 64 hex characters. Bad length or shape gives 400.
    /// </summary>
    public string?                                      OriginalHardwareThumbprint { get; init; }
    public string?                                      IocSource                { get; init; }
    public string?                                      MalwareFamily            { get; init; }
    public string?                                      Notes                    { get; init; }
}

/// <summary>
/// Body of <c>POST /admin/port-quarantines/{port}/release</c> — admin removal
/// path. The release verb is POST (not DELETE) so the call can carry an
/// attribution reason in the request body; the audit trail attaches the
/// admin email + reason to the wire-log row.
/// </summary>
/// <param name="Reason">
/// Operator attribution (e.g. "false-positive on legit dev tool", "fix in
/// release X.Y shipped, confirmed clean by user"). Surfaced in the
/// <c>zero_port_quarantine_release_attempted</c> wire-log envelope so an
/// SQL/OTel audit pass attaches WHY each release happened. Optional but
/// strongly recommended — empty release reasons are flagged in review.
/// </param>
public sealed class ReleasePortQuarantineRequest
{
    /// <summary>
    /// Carried in a POST body because the audit row needs it. It may be omitted, but an empty
    /// reason is flagged in review.
    /// </summary>
    public string? Reason { get; init; }
}

/// <summary>
/// Response shape for <c>GET /admin/port-quarantines</c>.
/// </summary>
public sealed class ListPortQuarantinesResponse
{
    /// <summary>Active, non-expired quarantines. Already filtered server-side.</summary>
    public required IReadOnlyList<PortQuarantineDto> Items { get; init; }
}

#endregion
