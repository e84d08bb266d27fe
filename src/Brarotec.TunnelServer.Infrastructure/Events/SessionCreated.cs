namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

/// <summary>
/// Represents an event indicating that a new session has been created.
/// </summary>
/// <remarks>This event encapsulates details about the session creation, including the proxy entry ID, session
/// time-to-live (TTL), tunnel host, and an optional public TCP port. It is designed to be used in scenarios requiring
/// session lifecycle tracking or logging.</remarks>
/// <param name="EventId">The unique identifier for this event instance.</param>
/// <param name="SessionId">The unique identifier of the session being created.</param>
/// <param name="Protocol">The protocol type of the session (e.g., HTTP, TCP).</param>
/// <param name="Timestamp">The UTC timestamp indicating when the session was created.</param>
/// <param name="ProxyEntryId">The identifier of the proxy entry associated with this session.</param>
/// <param name="Ttl">The time-to-live duration for the session, specifying how long the session remains valid.</param>
/// <param name="TunnelHost">The hostname of the tunnel used for the session.</param>
/// <param name="PublicTcpPort">The public TCP port associated with the session. This is optional and defaults to <see langword="null"/> if not
/// specified.</param>
public sealed record SessionCreated(
    Guid EventId,
    Guid SessionId,
    SessionProtocol Protocol,
    DateTimeOffset Timestamp,
    
    string ProxyEntryId,
    TimeSpan Ttl,
    string TunnelHost,
    int? PublicTcpPort = null
) : SessionEventBase(EventId, SessionId, Protocol, Timestamp);
