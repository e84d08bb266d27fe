namespace Brarotec.TunnelServer.Infrastructure.Contracts.Redis;

/// <summary>
/// Стандартные ключи Redis для четкого разграничения состояний системы (SOLID).
/// Префикс "tunnel" добавляется автоматически при создании RedisService.
/// </summary>
public static class RedisKeys
{
    /// <summary>
    /// Only the alias, tunnel-to-session and active-host keys carry this prefix; session, traffic
    /// and license-session keys are built without it, so changing the constant moves only the first
    /// group.
    /// </summary>
    private const string Prefix = "tunnel";

    #region Ownership & State

    /// <summary>
    /// Маппинг алиаса (домен или TCP-порт) на TunnelId: <c>tunnel:alias:{aliasType}:{aliasValue}</c>.
    /// TTL: <see cref="Redis.RedisTtl.AliasToTunnelId"/>.
    /// </summary>
    public static string AliasToTunnelId(string aliasType, string aliasValue)
    {
        // Alias type and value become colon-separated key segments; a blank segment would yield a
        // key such as "tunnel:alias::80", so both are rejected before formatting.
        ArgumentException.ThrowIfNullOrWhiteSpace(aliasType);
        ArgumentException.ThrowIfNullOrWhiteSpace(aliasValue);
        // Example: aliasType "tcp" and aliasValue "40001" give "tunnel:alias:tcp:40001".
        return $"{Prefix}:alias:{aliasType}:{aliasValue}";
    }

    /// <summary>Актуальный SessionId для Активного туннеля. TTL = Redis.RedisTtl.TunnelToSessionId </summary>
    public static string TunnelIdToSessionId(Guid tunnelId) => $"{Prefix}:{tunnelId}:session";

    /// <summary>
    /// Активен ли клиент прямо сейчас: <c>tunnel:{tunnelId}:activehost</c>.
    /// TTL: <see cref="Redis.RedisTtl.ActiveHost"/> — основа для Deterministic Device Re-entry и Graceful Handoff.
    /// </summary>
    public static string TunnelActiveHost(Guid tunnelId) => $"{Prefix}:{tunnelId}:activehost";

    #endregion
    #region Sessions & Quotas

    /// <summary>Данные сессии: sess:{sessionId} (TTL в PC)</summary>
    public static string Session(Guid sessionId) => $"sess:{sessionId}";

    /// <summary>
    /// Владелец сессии (proxy-entry, который её создал): <c>sess:{sessionId}:owner</c>.
    /// TTL: <see cref="Redis.RedisTtl.SessionOwnership"/>.
    /// </summary>
    public static string SessionOwner(Guid sessionId) => $"sess:{sessionId}:owner";

    /// <summary>Сессии по proxyEntry: sess:owner:{proxyEntryId}</summary>
    public static string SessionsByOwner(string proxyEntryId)
    {
        // An empty id would produce the bare "sess:owner:" key, which every blank caller would
        // share.
        ArgumentException.ThrowIfNullOrWhiteSpace(proxyEntryId);
        return "sess:owner:" + proxyEntryId;
    }

    /// <summary>Все активные сессии: sess:active:all</summary>
    public static string AllActiveSessions() => "sess:active:all";

    /// <summary>Активные HTTP сессии: sess:active:http</summary>
    public static string ActiveHttpSessions() => "sess:active:http";

    /// <summary>Активные TCP сессии: sess:active:tcp</summary>
    public static string ActiveTcpSessions() => "sess:active:tcp";

    /// <summary>Сессии текущие сессии по хэшу железки: sess:active:thumbprint:{hardwareThumbprint}</summary>
    public static string SessionsByThumbprint(string hardwareThumbprint)
    {
        // Same guard as for owners: a blank thumbprint would make all devices without one share a
        // single key.
        ArgumentException.ThrowIfNullOrWhiteSpace(hardwareThumbprint);
        return "sess:active:thumbprint:" + hardwareThumbprint;
    }

    /// <summary>Сессии по licenseId: license_sessions:{licenseId} (TTL в PC)</summary>
    public static string SessionsByLicense(Guid licenseId) => $"license_sessions:{licenseId}";

    /// <summary>Traffic in bytes: traffic:{hardwareThumbprint}:{date:yyyy-MM-dd} (TTL в PC)</summary>
    public static string TrafficCounter(string hardwareThumbprint, DateOnly date)
    {
        // The date is formatted as yyyy-MM-dd, one counter per device per calendar day, e.g.
        // "traffic:abc:2024-03-05" style keys.
        ArgumentException.ThrowIfNullOrWhiteSpace(hardwareThumbprint);
        return $"traffic:{hardwareThumbprint}:{date:yyyy-MM-dd}";
    }

    /// <summary>Traffic in bytes: traffic:{hardwareThumbprint}:{date:yyyy-MM-dd} (TTL в PC)</summary>
    public static string TrafficCounter(string hardwareThumbprint, DateTimeOffset timestamp) => TrafficCounter(hardwareThumbprint, DateOnly.FromDateTime(timestamp.Date));

    #endregion
}
