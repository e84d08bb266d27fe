using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Normalized tunnel metadata with protocol-aware representation.
/// </summary>
public sealed record TunnelMetadata
{
    /// <summary>
    /// Unique tunnel identifier (server-assigned GUID).
    /// </summary>
    public required Guid TunnelId { get; init; }

    /// <summary>
    /// Session identifier for this tunnel connection.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// License ID associated with this tunnel.
    /// </summary>
    public required Guid LicenseId { get; init; }

    /// <summary>
    /// Protocol type (HTTP or TCP).
    /// </summary>
    public required SessionProtocol Protocol { get; init; }

    /// <summary>
    /// All aliases for this tunnel (subdomains, custom domains, TCP ports).
    /// </summary>
    public required IReadOnlyList<TunnelAlias> Aliases { get; init; }

    /// <summary>
    /// Tunnel creation timestamp.
    /// </summary>
    public required DateTimeOffset CreatedAt { get; init; }

    /// <summary>
    /// Timestamp when the tunnel connection was established.
    /// </summary>
    public required DateTimeOffset ConnectedAt { get; init; }

    /// <summary>
    /// Expiration timestamp for ephemeral tunnels (null for persistent).
    /// </summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>
    /// Fixed TCP port assigned to this tunnel (only set if Protocol is TCP and a fixed port has been assigned).
    /// Null if no TCP port mapping exists for this tunnel.
    /// </summary>
    public int? FixedTcpPort { get; init; }

    /// <summary>
    /// TCP connection endpoint hostname (null for HTTP tunnels or if not configured).
    /// </summary>
    public string? TcpHost { get; init; }

    /// <summary>
    /// TCP connection endpoint port.
    /// </summary>
    public int? TcpPort { get; init; }

    /// <summary>
    /// Full TCP endpoint string (computed from TcpHost:TcpPort).
    /// </summary>
    public string? TcpEndpoint => TcpHost != null && TcpPort.HasValue
        ? $"{TcpHost}:{TcpPort.Value}"
        : null;

    /// <summary>
    /// Get the primary HTTP alias (uuid or human subdomain) if this is an HTTP tunnel.
    /// </summary>
    public TunnelAlias? GetPrimaryHttpAlias()
    {
        // Picks the first subdomain alias in list order, not the one flagged IsPrimary; custom
        // domains are never returned here.
        return Aliases.FirstOrDefault(a => a.IsUuidSubdomain || a.IsHumanSubdomain);
    }

    /// <summary>
    /// Get the TCP port alias if this is a TCP tunnel.
    /// </summary>
    public TunnelAlias? GetTcpPortAlias()
    {
        // First TCP alias in list order; null when the tunnel has none, whatever Protocol says.
        return Aliases.FirstOrDefault(a => a.IsTcpPort);
    }

    /// <summary>
    /// Get all HTTP aliases (subdomains + custom domains).
    /// </summary>
    public IReadOnlyList<TunnelAlias> GetHttpAliases()
    {
        // Returns a new list each call, so callers may keep or change it without affecting
        // Aliases.
        return Aliases.Where(a => a.IsUuidSubdomain || a.IsHumanSubdomain || a.IsCustomDomain).ToList();
    }

    /// <summary>
    /// Check if this tunnel is currently active (not expired).
    /// </summary>
    public bool IsActive => ExpiresAt is null || ExpiresAt > DateTimeOffset.UtcNow;

    /// <summary>
    /// Get the public URL where this tunnel is accessible.
    /// </summary>
    public string? PublicUrl { get; init; }

    /// <summary>
    /// Get a user-friendly display string for UI purposes.
    /// </summary>
    public string ToDisplayString()
    {
        // Prefers a subdomain, then falls back to whatever alias comes first, which may be a
        // custom domain or TCP port. An empty Aliases list gives the "(no aliases)" text.
        var primaryAlias = GetPrimaryHttpAlias() ?? Aliases.FirstOrDefault();
        return primaryAlias is null
            ? $"Tunnel {TunnelId} (no aliases)"
            : $"Tunnel {TunnelId}: {primaryAlias.ToDisplayString()}";
    }

    /// <summary>
    /// CIDR-normalized includes-list ingest guardrail for this tunnel.
    /// </summary>
    public IReadOnlyList<string>? IpAllowCidrs { get; init; }
}
