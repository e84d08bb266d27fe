namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

/// <summary>
/// Represents the base class for events related to a session, providing common properties such as event identifier,
/// session identifier, protocol, and timestamp.
/// </summary>
/// <remarks>This class is intended to be inherited by more specific session event types. It encapsulates
/// shared data and behavior, ensuring consistency across derived event implementations.</remarks>
/// <param name="EventId">The unique identifier for the event.</param>
/// <param name="SessionId">The unique identifier for the session associated with the event.</param>
/// <param name="Protocol">The protocol used for the session, represented as a <see cref="SessionProtocol"/> value.</param>
/// <param name="Timestamp">The UTC timestamp indicating when the event occurred.</param>
public abstract record SessionEventBase(
    Guid EventId,
    Guid SessionId,
    SessionProtocol Protocol,
    DateTimeOffset Timestamp
);
