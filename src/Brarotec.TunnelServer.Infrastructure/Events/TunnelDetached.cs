/*
 * Same shape as TunnelAttached plus a Reason string; record equality compares every positional
 * value, Reason included.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

public sealed record TunnelDetached(
    System.Guid EventId,
    System.Guid SessionId,
    SessionProtocol Protocol,
    System.DateTimeOffset Timestamp,

    string ProxyEntryInstanceId,
    System.Guid TunnelId,
    string HardwareThumbprint,
    string Reason
) : SessionEventBase(EventId, SessionId, Protocol, Timestamp);
