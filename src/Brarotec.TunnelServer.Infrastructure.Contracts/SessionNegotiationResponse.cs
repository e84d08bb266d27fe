using System;
using System.Collections.Generic;
using Brarotec.TunnelServer.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Reply to session negotiation. Required members must be set by every producer; optional ones may
/// be null, so readers must handle a missing TunnelMetadata, PublicUrl or tunnel endpoint.
/// SessionId and PublicTcpEndpoint are obsolete and duplicate data inside TunnelMetadata, so
/// producers filling both should keep them consistent until removal.
/// </summary>
public sealed class SessionNegotiationResponse
{
    /// <summary>
    /// List of licenses available on this account (for UI license selection)
    /// </summary>
    public List<LicenseEndpointInfo>? AvailableLicenses { get; init; }

    /// <summary>
    /// Tunnel metadata with normalized alias representation (server-assigned)
    /// </summary>
    public TunnelMetadata? TunnelMetadata { get; init; }

    /// <summary>
    /// Negotiated session ID for this tunnel
    /// </summary>
    [Obsolete("Use TunnelMetadata.SessionId instead. This field will be removed in Phase 8.")]
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Console friendly identifier for this proxy registration (for example, edge-1).
    /// </summary>
    public required string ProxyEntryId { get; init; }

    /// <summary>
    /// Public URL where this tunnel is accessible.
    /// </summary>
    public string? PublicUrl { get; init; }

    /// <summary>
    /// Bootstrap endpoint for establishing tunnel connection (hostname only, no port)
    /// </summary>
    public string? BootstrapEndpoint { get; init; }

    /// <summary>
    /// Tunnel hostname for bootstrap.
    /// </summary>
    public string? TunnelHost { get; init; }

    /// <summary>
    /// Tunnel port for bootstrap connection (typically 443)
    /// </summary>
    public int? TunnelPort { get; init; }

    /// <summary>
    /// Transport type negotiated for this session.
    /// </summary>
    public required TransportType Transport { get; init; }

    /// <summary>
    /// JWT token for authenticating subsequent tunnel operations.
    /// </summary>
    public required string Jwt { get; init; }

    /// <summary>
    /// Timestamp when the JWT expires (UTC).
    /// </summary>
    public required DateTimeOffset ExpiresAtUtc { get; init; }

    /// <summary>
    /// Seconds until JWT expires.
    /// </summary>
    public required int TtlSeconds { get; init; }

    /// <summary>
    /// Publicly reachable TCP endpoint for data-plane connections.
    /// </summary>
    [Obsolete("Use TunnelMetadata.GetTcpPortAlias() instead. This field will be removed in Phase 8.")]
    public string? PublicTcpEndpoint { get; init; }

    /// <summary>
    /// Optional capability strings negotiated for the session (e.g., flow control).
    /// </summary>
    public string[]? NegotiatedCapabilities { get; init; }

    /// <summary>
    /// Console-managed desired tunnel states for the authenticated runtime identity.
    /// </summary>
    public List<DesiredTunnelState>? DesiredTunnelStates { get; init; }
}
