using System;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

/// <summary>
/// Publish when a license is revoked by the administrator.
/// This event must trigger immediate termination of all active tunnels for the license.
/// </summary>
/// <param name="EventId">Unique event id (for idempotency)</param>
/// <param name="LicenseId">License id</param>
/// <param name="SessionId">Session that must be terminated</param>
/// <param name="Timestamp">UTC timestamp</param>
/// <param name="Reason">Optional: Reason for revocation</param>
public sealed record LicenseRevoked(
    Guid EventId,
    Guid LicenseId,
    Guid SessionId,
    DateTimeOffset Timestamp,
    string Reason
);
