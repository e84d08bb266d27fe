/*
 * Positional record whose first four values go to SessionEventBase; the other three identify the
 * proxy instance, tunnel and hardware.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

public sealed record TunnelAttached(
    System.Guid EventId,
    System.Guid SessionId,
    SessionProtocol Protocol,
    System.DateTimeOffset Timestamp,

    string ProxyEntryInstanceId,
    System.Guid TunnelId,
    string HardwareThumbprint
) : SessionEventBase(EventId, SessionId, Protocol, Timestamp);
