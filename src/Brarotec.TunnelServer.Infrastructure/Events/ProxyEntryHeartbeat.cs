using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

/// <summary>
/// Event emitted by Proxy Entry to maintain its registration and report active tunnel inventory.
/// This event serves dual purposes:
/// 1. Health Check: Proves Proxy Entry is alive and operational
/// 2. Inventory Reconciliation: Reports list of active tunnels for drift detection
/// Routing key: "proxyentry.heartbeat"
/// </summary>
/// <param name="EventId">Unique event identifier for idempotency</param>
/// <param name="Timestamp">UTC timestamp when heartbeat was sent</param>
/// <param name="ProxyEntryInstanceId">Unique PE instance identifier (from machine ID or env variable)</param>
/// <param name="ActiveTunnels">List of all active tunnel sessions currently served by this PE</param>
public sealed record ProxyEntryHeartbeat(
    Guid EventId,
    DateTimeOffset Timestamp,
    string ProxyEntryInstanceId,
    List<ActiveTunnelInfo> ActiveTunnels
);
