using System.ComponentModel.DataAnnotations;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// Represents the v2 response payload returned by the server during session negotiation.
/// Includes available and rejected licenses, discovery error, tunnel metadata,
/// data-plane endpoint info, and version compatibility status.
/// </summary>
public sealed class SessionNegotiationResponseV2
{
    /// <summary>
    /// Bounds applied by ResolvePresencePollIntervalSeconds to any positive server-requested
    /// cadence; changing them changes how clients clamp the pushed value.
    /// </summary>
    public const int MinimumPresencePollIntervalSeconds = 5;
    public const int MaximumPresencePollIntervalSeconds = 300;

    /// <summary>
    /// A collection of all licenses currently available to and usable by the client.
    /// </summary>
    public List<LicenseEndpointInfo>? AvailableLicenses { get; init; }

    /// <summary>
    /// The list of licenses which cant be used by the client (revoked, out of bandwidth, ...).
    /// </summary>
    public List<RejectedLicense>? RejectedLicenses { get; init; }

    /// <summary>
    /// If discovery failed or currently unavailable: the reason.
    /// </summary>
    public DiscoveryErrorCode DiscoveryErrorCode { get; init; }

    /// <summary>
    /// Human-readable reason that only supports the <see cref="DiscoveryErrorCode"/>.
    /// Should not be used client-side for error handling!
    /// </summary>
    public string? DiscoveryErrorMessage { get; init; }

    /// <summary>
    /// Optional metadata for tunnel extensions.
    /// </summary>
    public TunnelMetadata? TunnelMetadata { get; init; }

    /// <summary>
    /// Stable server proxy entry identity for bootstrap endpoint selection.
    /// </summary>
    public string? ProxyEntryId { get; init; }

    /// <summary>
    /// Public url (with scheme) the client should use for all
    /// subsequent API calls: bootstrap, status, presence, polling, renew.
    /// Allows future server topology changes (country split, host move,
    /// LB primary swap) without shipping a new client binary.
    /// </summary>
    public string? PublicUrl { get; init; }

    /// <summary>
    /// The endpoint to use for bootstrapping and establishing a session / a control connection.
    /// </summary>
    public string? BootstrapEndpoint { get; init; }

    /// <summary>
    /// The selected data-plane TCP address.
    /// </summary>
    public string? TunnelHost { get; init; }

    /// <summary>
    /// The selected data-plane TCP port.
    /// </summary>
    public int? TunnelPort { get; init; }

    /// <summary>
    /// The selected data-plane transport. V2 native mode is TCP.
    /// </summary>
    public TransportType? Transport { get; init; }

    /// <summary>
    /// Short-lived JWT for the native PublicTcp data plane.
    /// </summary>
    public string? Jwt { get; init; }

    /// <summary>
    /// V3 absolute expiry timestamp for the short-lived native data-plane JWT.
    /// </summary>
    public DateTimeOffset? ExpiresAtUtc { get; init; }

    /// <summary>
    /// V3 relative expiry for the short-lived native data-plane JWT.
    /// Recommended v3 clients should prefer this over comparing ExpiresAtUtc with wall-clock time.
    /// </summary>
    public int? TtlSeconds { get; init; }

    /// <summary>
    /// Optional public TCP bootstrap endpoint in "host:port" format exposed by the server.
    /// </summary>
    public string? PublicTcpEndpoint { get; init; }

    /// <summary>
    /// Version compatibility verdict for the connected client. <c>Null</c> when the
    /// server does not enforce compatibility.
    /// </summary>
    public ClientVersionStatus? VersionStatus { get; init; }

    /// <summary>
    /// Capability strings the server has negotiated against this session, intersected with the
    /// capabilities the client claimed during bootstrap. Optional additive metadata only —
    /// absence means no extra capability flags are active.
    /// </summary>
    public string[]? NegotiatedCapabilities { get; init; }

    /// <summary>
    /// Cabinet-pushed desired tunnel states for this license.
    /// Populated on session-negotiation responses so reconnecting clients
    /// can reconcile their local enabled-set without waiting for a live push.
    /// </summary>
    public List<DesiredTunnelState>? DesiredTunnelStates { get; init; }

    /// <summary>
    /// V7 presence poll cadence for health-only reporting over an established data plane.
    /// Null means the client should keep its current local cadence.
    /// </summary>
    public int? PresencePollIntervalSeconds { get; init; }

    /// <summary>
    /// A null, zero or negative request keeps the client's current cadence; any positive value is
    /// clamped into 5..300 seconds. For example, 2 becomes 5, 600 becomes 300, 60 stays 60, and
    /// null with a current cadence of 30 returns 30.
    /// </summary>
    public static int ResolvePresencePollIntervalSeconds(int? requestedIntervalSeconds, int currentIntervalSeconds)
        => requestedIntervalSeconds is > 0
            ? Math.Clamp(requestedIntervalSeconds.Value, MinimumPresencePollIntervalSeconds, MaximumPresencePollIntervalSeconds)
            : currentIntervalSeconds;
}
