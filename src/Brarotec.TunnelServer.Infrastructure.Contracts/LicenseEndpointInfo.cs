using System.Text.Json.Serialization;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Represents information about a single Tunnel Endpoint associated with a user's License ID.
/// Used in the GET /v1/licenses/current API response.
///
/// Wire shape: each endpoint exposes a typed
/// <see cref="Addresses"/> array (one entry per subdomain / alias the license
/// owns for this Tunnel) plus a <see cref="PrimaryAddress"/>.
///
/// The legacy <c>Endpoint</c> host-only string is preserved as an obsolete
/// property for compatibility reads against older servers.
/// </summary>
public sealed class LicenseEndpointInfo
{
    /// <summary>
    /// The wire name "LicenseId" carries the secret string, while "InternalId" below carries the
    /// Guid; renaming either JSON name breaks existing peers even though the C# names differ.
    /// </summary>
    [JsonPropertyName("LicenseId")]
    public required string LicenseSecret { get; init; }

    /// <summary>
    /// Wire name kept as "InternalId" so the Guid does not collide with the secret's "LicenseId"
    /// field.
    /// </summary>
    [JsonPropertyName("InternalId")]
    public required Guid LicenseId { get; init; }

    /// <summary>
    /// Free-form plan name as sent by the server; no value set is enforced here.
    /// </summary>
    public required string Plan { get; init; }

    /// <summary>
    /// All public addresses the license owns for this Tunnel. May be null against
    /// older servers — callers should prefer <see cref="EffectiveAddresses"/> which falls back
    /// to a single primary entry derived from the legacy <c>Endpoint</c> host string.
    /// </summary>
    public IReadOnlyList<LicensePublicAddress>? Addresses { get; init; }

    /// <summary>
    /// The currently-primary address for this endpoint. <c>null</c> only against
    /// older servers — use <see cref="EffectivePrimaryAddress"/> for a non-null
    /// fallback.
    /// </summary>
    public LicensePublicAddress? PrimaryAddress { get; init; }

    /// <summary>
    /// Optional display name; null when the server sends none.
    /// </summary>
    public string? Nickname { get; init; }

    /// <summary>
    /// Null when the server omits a creation time.
    /// </summary>
    public DateTimeOffset? CreatedAt { get; init; }

    /// <summary>
    /// Legacy host-only string (e.g. "abcd.tunnel.example"). DEPRECATED.
    /// New consumers should use <see cref="PrimaryAddress"/>.
    /// Returns <see cref="PrimaryAddress"/>.<c>Host</c> when populated, else the raw
    /// value of the deserialized legacy field.
    /// </summary>
    [Obsolete("Use PrimaryAddress.Host (bare) or PrimaryAddress.Url (full). Removed in 0.6.0 per ADR-032 Phase 1 / D2.")]
    public string? Endpoint
    {
        // A populated PrimaryAddress always wins, so the legacy string is visible only when
        // PrimaryAddress is null.
        get => PrimaryAddress?.Host ?? _endpointBackingField;
        // Stored unchanged so EffectivePrimaryAddress can still fall back to it when
        // PrimaryAddress is absent.
        init => _endpointBackingField = value;
    }

    /// <summary>
    /// Read directly by EffectivePrimaryAddress to avoid the obsolete getter and its PrimaryAddress
    /// precedence.
    /// </summary>
    private readonly string? _endpointBackingField;

    /// <summary>
    /// Non-null fallback for the primary address. When <see cref="PrimaryAddress"/>
    /// is absent, the property synthesises a placeholder <see cref="LicensePublicAddress"/>
    /// using the legacy host string, or "unknown" when even that is absent.
    /// </summary>
    public LicensePublicAddress EffectivePrimaryAddress
    {
        // Builds a new instance on each read when no PrimaryAddress exists, so compare by value,
        // not by reference.
        get
        {
            // A server-supplied primary is returned as-is, even if its IsPrimary flag is false.
            if (PrimaryAddress is not null) return PrimaryAddress;
            // A null, empty or whitespace legacy host becomes "unknown", because FromHost throws on
            // empty or whitespace input.
            string host = _endpointBackingField ?? string.Empty;
            return LicensePublicAddress.FromHost(
                host: string.IsNullOrWhiteSpace(host) ? "unknown" : host,
                type: "Legacy",
                isPrimary: true,
                allocationId: null,
                scheme: "https");
        }
    }

    /// <summary>
    /// Non-null address list for the endpoint. When the server omits the
    /// collection, synthesises a single-entry list from
    /// <see cref="EffectivePrimaryAddress"/>.
    /// </summary>
    public IReadOnlyList<LicensePublicAddress> EffectiveAddresses =>
        Addresses ?? new[] { EffectivePrimaryAddress };

    /// <summary>
    /// True when this license has an active paid or free entitlement
    /// attached to this tunnel's session. The field name is kept as
    /// <c>IsPaid</c> for wire-shape stability against historical clients.
    /// </summary>
    public required bool IsPaid { get; init; }

    /// <summary>
    /// Effective tunnel status for displaying the routing mode for this particular client.
    /// </summary>
    public required TunnelStatus TunnelStatus { get; init; }

    /// <summary>
    /// True when <see cref="TunnelStatus"/> is the license-level default for this
    /// tunnel. False means a per-tunnel override exists.
    /// </summary>
    public required bool IsDefault { get; init; }

    /// <summary>
    /// Child tunnel attachments that share this command nickname/address.
    /// A nickname may identify multiple attachments while each attachment is
    /// still only one durable tunnel.
    /// </summary>
    public List<TunnelSummary>? Tunnels { get; init; }
}

/// <summary>
/// Typed alias-list entry surfaced via
/// <see cref="LicenseEndpointInfo.Addresses"/> and
/// <see cref="LicenseEndpointInfo.PrimaryAddress"/>.
/// <para>
/// <see cref="Url"/> is the full HTTP URL. <see cref="Host"/> is the same minus
/// the scheme prefix — convenient for SNI routing, log lines, and CLI display.
/// </para>
/// </summary>
public sealed class LicensePublicAddress
{
    /// <summary>Full HTTP URL (e.g. "https://abcd.tunnel.example").</summary>
    public required string Url { get; init; }

    /// <summary>Same as <see cref="Url"/> minus the scheme prefix (e.g. "abcd.tunnel.example").</summary>
    public required string Host { get; init; }

    /// <summary>Alias shape, e.g. "Uuid" or "Legacy".</summary>
    public required string Type { get; init; }

    /// <summary>True for the alias chosen as primary at this moment.</summary>
    public required bool IsPrimary { get; init; }

    /// <summary>
    /// Allocation id for Hosted aliases; null for Custom aliases (which have no
    /// subdomain allocation row).
    /// </summary>
    public Guid? AllocationId { get; init; }

    /// <summary>
    /// Construct a single-address entry from a host string + shape/primary flags.
    /// <see cref="Url"/> is synthesized as <c>{scheme}://{host}</c> unless the host
    /// already carries a scheme.
    /// </summary>
    public static LicensePublicAddress FromHost(
        string host,
        string type = "Uuid",
        bool isPrimary = true,
        Guid? allocationId = default,
        string scheme = "https")
    {
        // Throws on null, empty or whitespace so neither Url nor Host can be blank.
        ArgumentException.ThrowIfNullOrWhiteSpace(host);
        string url = host.Contains("://", StringComparison.Ordinal)
            ? host
            : $"{scheme}://{host}";
        // Host field is the bare hostname, can strip scheme defensively.
        string bare = host.Contains("://", StringComparison.Ordinal)
            ? host[(host.IndexOf("://", StringComparison.Ordinal) + 3)..]
            : host;

        return new LicensePublicAddress
        {
            Url = url,
            Host = bare,
            Type = type,
            IsPrimary = isPrimary,
            AllocationId = allocationId,
        };
    }
}

/// <summary>
/// Child tunnel attachment summary nested under each license
/// <c>/v1/licenses/current</c> row's <see cref="LicenseEndpointInfo.Tunnels"/>.
/// </summary>
public sealed class TunnelSummary
{
    /// <summary>Durable attachment ID — distinct per host/private-DNS chain.</summary>
    public required Guid TunnelId { get; init; }

    /// <summary>Operator-supplied command nickname, or null when the chain has no nickname.</summary>
    public string? Name { get; init; }

    /// <summary>True for the child attachment the server resolves as default exit.</summary>
    public required bool IsPrimary { get; init; }

    /// <summary>Full public URL when the child attachment has one, else null.</summary>
    public string? PublicUrl { get; init; }
}

/// <summary>
/// Constants and validation for operator-bound private-access (SSH) on the
/// XTunnel protocol.
/// </summary>
public static class PrivateSshCapabilities
{
    /// <summary>
    /// Capability identifier a consumer advertises when it supports private SSH access.
    /// </summary>
    public const string V1 = "private-ssh-v1";

    /// <summary>HTTP header name for the consumer's SSH public-key SHA-256 fingerprint.</summary>
    public const string KeyHeader = "X-XTunnel-SSH-Key";

    /// <summary>
    /// True iff <paramref name="hash"/> is the lowercase hex
    /// VALUE shape the wire declares (64 chars, [0-9a-f]).
    /// </summary>
    public static bool IsValidKeyHash(string? hash) =>
        hash is not null
        && hash.Length == 64
        && hash.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'));
}
