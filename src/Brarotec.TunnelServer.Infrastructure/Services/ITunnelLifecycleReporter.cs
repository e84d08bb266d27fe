/*
 * Contract for reporting a tunnel attaching to or detaching from a session, and for sending a
 * heartbeat with active tunnels; both report methods take the same identifiers, and detach also
 * takes a reason.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brarotec.TunnelServer.Infrastructure.Contracts.Events;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Services;

public interface ITunnelLifecycleReporter
{
    Task ReportTunnelAttachedAsync(
        Guid sessionId,
        Guid tunnelId,
        SessionProtocol protocol,
        string hardwareThumbprint,
        CancellationToken cancellationToken = default);

    Task ReportTunnelDetachedAsync(
        Guid sessionId,
        Guid tunnelId,
        SessionProtocol protocol,
        string hardwareThumbprint,
        string reason,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The parameter is a List, so callers must pass a concrete list rather than any sequence.
    /// </summary>
    Task SendHeartbeatAsync(
        List<ActiveTunnelInfo> activeTunnels,
        CancellationToken cancellationToken = default);
}
