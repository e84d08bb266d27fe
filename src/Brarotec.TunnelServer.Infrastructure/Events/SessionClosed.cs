namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

/// <summary>
/// Represents an event indicating that a session has been closed, along with the reason for its closure.
/// </summary>
/// <remarks>This class extends <see cref="SessionEventBase"/> to include a reason for the session's
/// closure.  It is immutable and provides equality comparison based on its properties.</remarks>
/// <param name="EventId">The unique identifier for this event instance.</param>
/// <param name="SessionId">The unique identifier of the session that was closed.</param>
/// <param name="Protocol">The protocol associated with the session (e.g., HTTP, TCP).</param>
/// <param name="Timestamp">The UTC timestamp indicating when the session was closed.</param>
/// <param name="Reason">The reason for the session's closure.</param>
public sealed record SessionClosed(
    Guid EventId,
    Guid SessionId,
    SessionProtocol Protocol,
    DateTimeOffset Timestamp,
    string Reason
) : SessionEventBase(EventId, SessionId, Protocol, Timestamp);
