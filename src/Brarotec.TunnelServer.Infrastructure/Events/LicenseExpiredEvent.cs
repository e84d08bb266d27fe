using System;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

/// <summary>
/// Domain event published when a license has expired.
/// Triggers termination of active tunnels for the license in Tunnel Server.
/// </summary>
public sealed record LicenseExpiredEvent
{
    public required Guid LicenseId { get; init; }
    
    public required string SecretKey { get; init; }
    
    /// <summary>
    /// Null when the license is not bound to a hardware thumbprint.
    /// </summary>
    public string? HardwareThumbprint { get; init; }
    
    /// <summary>
    /// Null when the license has no fixed TCP port.
    /// </summary>
    public int? FixedTcpPort { get; init; }
    
    public required string Tier { get; init; }
    
    public required DateTimeOffset ExpiredAtUtc { get; init; }
}
