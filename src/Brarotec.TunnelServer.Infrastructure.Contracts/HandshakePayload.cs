using System.Text.Json.Serialization;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Handshake body a client sends when opening a tunnel session. Every nullable member may be absent
/// from older clients, so readers must treat null as "not reported" rather than as a meaningful
/// value.
/// </summary>
public sealed class HandshakePayload
{
    /// <summary>
    /// A unique client identifier used to enforce concurrency limits.
    /// </summary>
    public required string HardwareThumbprint { get; init; }

    /// <summary>
    /// REVOKED - Paid/Free status is now validated via ECS JWT, not hardcoded secret.
    /// DEPRECATED: Kept for backward compatibility during migration period.
    /// </summary>
    public string? SecretToken { get; init; }

    /// <summary>
    /// Identifies the client-facing protocol v2 session behavior.
    /// (v2 is the only supported protocol.)
    /// </summary>
    public required SessionProtocol Protocol { get; init; }

    /// <summary>
    /// The License Secret (e.g. "XXXX-XXXX-XXXX-XXXX") that the client wants to attribute
    /// this tunnel to. The exported JSON field remains SelectedLicenseId for wire compatibility.
    /// </summary>
    [JsonPropertyName("SelectedLicenseId")]
    public string? SelectedLicenseSecret { get; init; }

    /// <summary>
    /// True if the client wants to evict an existing session holding the target domain.
    /// </summary>
    public bool ForceReplace { get; init; }

    /// <summary>
    /// Optional explicit TunnelId for durable reconnects. When present, the server
    /// should continue using this tunnel identity (and its domain mapping) instead
    /// of generating a brand-new one.
    /// </summary>
    public Guid? TunnelId { get; init; }

    /// <summary>
    /// Deprecated legacy client identifier.
    /// This still arrives from older V1-capable clients and is retained on the
    /// wire for compatibility, but it no longer participates in V2 tunnel identity.
    /// </summary>
    [Obsolete("Use TunnelId instead for reconnect scenarios. DevSessionId is deprecated in Phase 7.")]
    public Guid? DevSessionId { get; init; }

    /// <summary>
    /// XTunnel client version (e.g., "0.0.2") used to support version-based restrictions
    /// such as the EAP/API_TUNNEL restriction for v&lt;0.0.3 clients.
    /// </summary>
    public string? ClientVersion { get; init; }

    /// <summary>
    /// GitHub release version string (e.g. "0.3.12") reported independently of
    /// the NuGet AssemblyVersion in <see cref="ClientVersion"/>.
    /// Wire compatibility: older clients that omit this field return null.
    /// </summary>
    public string? ClientReleaseVersion { get; init; }

    /// <summary>
    /// The protocol contract version number the client was built against (e.g. 1).
    /// Used for client-server compatibility verification per ADR-024.
    /// </summary>
    public int? ContractVersion { get; init; }

    /// <summary>
    /// The specific alias host the client selected from the alias list (CLIENT_LIST_FEATURE).
    /// When set, the server validates this host is in the alias list, then resolves it back
    /// to the canonical tunnel-address.
    /// </summary>
    public string? RequestedPrimaryHost { get; init; }

    /// <summary>
    /// Capability metadata the client supports.
    /// Empty or null means the client only understands the current core v2 behavior.
    /// </summary>
    public string[]? SupportedCapabilities { get; init; }

    /// <summary>
    /// Ephemeral per-process GUID identifying this client
    /// instance's control plane (also the WS sender token). NEVER persisted on disk.
    /// Distinct from <see cref="MachineId"/>, which is the durable per-machine identity.
    /// </summary>
    public Guid? ClientInstanceId { get; init; }

    /// <summary>
    /// Durable per-machine identity (Layer 2 per ADR-029).
    /// Survives process restart for the same machine.
    /// </summary>
    public Guid? MachineId { get; init; }

    /// <summary>
    /// Human-readable host name for the admin web
    /// Active Devices surface. Never the primary identifier
    /// (Environment.MachineName is locale/network-influenced).
    /// </summary>
    public string? MachineName { get; init; }

    /// <summary>
    /// Tunnel IDs this client hydrated locally but which are NOT bound
    /// to its CURRENT license/hardware, so the server can reconcile orphans across
    /// re-auth/license switches.
    /// </summary>
    public Guid[]? KnownTunnelIds { get; init; }

    /// <summary>
    /// Lowercase-hex SHA-256 fingerprint of
    /// the consumer's <c>id_ed25519.pub</c>. Omitted when the consumer
    /// did not opt in to SSH signing (i.e. <c>--no-ssh</c>).
    /// </summary>
    public string? PrivateSshKeyHash { get; init; }

    /// <summary>
    /// Public anchor JSON containing the
    /// consumer-minted <c>{operatorMachineId, nonce, timestamp}</c> subset
    /// of a bind permit. Omitted for legacy clients.
    /// </summary>
    public string? PrivateAccessBindPermit { get; init; }
}
