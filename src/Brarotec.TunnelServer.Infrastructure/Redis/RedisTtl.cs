namespace Brarotec.TunnelServer.Infrastructure.Contracts.Redis;

/// <summary>
/// Константы TTL для Redis ключей - единый источник истины.
/// КРИТИЧНО: kickTtl MUST <= sessionTtl, иначе stale routing [Source: docs/archive/tunnel-server/tunnel-server-v2/components/PROXY-ENTRY.md#routing-logic]
/// </summary>
public static class RedisTtl
{
    /// <summary>
    /// TunnelAlias lookup TTL: <c>tunnel:alias:{type}:{value}</c> → TunnelId.
    /// Cold-path lookup session via <see cref="TunnelToSessionId"/> fails → background DB alias resolution (24h).
    /// </summary>
    public static readonly TimeSpan AliasToTunnelId = TimeSpan.FromHours(24);

    /// <summary>
    /// Routing cache TTL: Tunnel → Session lookup (<c>tunnel:{tunnelId}:session</c>).
    /// MUST be <= FreeSession and <= PaidSession to prevent stale routing on session reconnect.
    /// </summary>
    public static readonly TimeSpan TunnelToSessionId = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Active client host TTL: <c>tunnel:{tunnelId}:activehost</c> — hard invariant for узлы.
    /// Client is considered active IFF this key exists.
    /// Used for: Deterministic Device Re-entry, Graceful Handoff (cross-узел kick).
    /// MUST equal <see cref="SessionOwnership"/>.
    /// </summary>
    public static readonly TimeSpan ActiveHost = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Session history TTL for Free tier: <c>sess:{sessionId}</c>.
    /// Must be >= <see cref="TunnelToSessionId"/> — explicit invariant check in static constructor.
    /// </summary>
    public static readonly TimeSpan FreeSession = TimeSpan.FromHours(4);

    /// <summary>
    /// Session history TTL for paid tiers: <c>sess:{sessionId}</c>.
    /// Must be >= <see cref="TunnelToSessionId"/> — explicit invariant check in static constructor.
    /// </summary>
    public static readonly TimeSpan PaidSession = TimeSpan.FromHours(24);

    /// <summary>
    /// Session owner TTL: <c>sess:{sessionId}:owner</c> → узел, создавший сессию (sticky routing).
    /// MUST equal <see cref="TunnelToSessionId"/> — explicit invariant check in static constructor.
    /// </summary>
    public static readonly TimeSpan SessionOwnership = TimeSpan.FromMinutes(5);

    /// <summary>TTL для traffic counters. Cleanup после окончания месяца. </summary>
    public static readonly TimeSpan TrafficCounter = TimeSpan.FromDays(30);

    /// <summary>
    /// Static constructor validates invariants (fail-fast in dev).
    /// </summary>
    static RedisTtl()
    {
        // CRITICAL INVARIANT CHECKS — fail fast in dev if violated
        // Prevents stale routing: old session cache TTL must expire before new session TTL
        if (TunnelToSessionId > FreeSession)
        {
            // Static constructor failures surface as TypeInitializationException on first use of
            // any RedisTtl member, and the type stays unusable for the process lifetime.
            throw new InvalidOperationException(
                $"CRITICAL: TunnelToSessionId TTL ({TunnelToSessionId}) MUST be <= FreeSession TTL ({FreeSession}) " +
                $"to avoid stale routing! " +
                $"Stale routing causes 503 errors when ProxyEntry tries to route to expired session.");
        }

        // With current values, 5 minutes against 24 hours, this and the FreeSession check always
        // pass; they guard future edits of the constants.
        if (TunnelToSessionId > PaidSession)
        {
            throw new InvalidOperationException(
                $"CRITICAL: TunnelToSessionId TTL ({TunnelToSessionId}) MUST be <= PaidSession TTL ({PaidSession}) " +
                $"to avoid stale routing!");
        }

        // Equality, not just ordering, is required: ownership and the routing cache must expire
        // together. ActiveHost is not checked here even though its doc asks it to equal
        // SessionOwnership, so changing it needs manual care.
        if (SessionOwnership != TunnelToSessionId)
        {
            throw new InvalidOperationException(
                $"CRITICAL: SessionOwnership TTL ({SessionOwnership}) SHOULD equal TunnelToSessionId TTL ({TunnelToSessionId}) " +
                $"to prevent ownership outliving routing cache. " +
                $"Mismatch can cause race conditions in multi-instance ProxyEntry deployments.");
        }
    }

    /// <summary>
    /// Возвращает TTL сессии по типу тарифа: <see cref="FreeSession"/> для <c>Free</c> или null, иначе — <see cref="PaidSession"/>.
    /// </summary>
    public static TimeSpan GetSessionTtl(string? licenseTier) =>
        licenseTier is null || licenseTier == "Free" ? FreeSession : PaidSession;
}
