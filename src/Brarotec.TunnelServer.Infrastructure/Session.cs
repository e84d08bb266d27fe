using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Сессия туннелирования.
/// Создается после успешного handshake, используется Client → ProxyEntry.
/// </summary>
public sealed record Session
{
    /// <summary>
    /// Уникальный идентификатор сессии. Генерируется API Server.
    /// </summary>
    public required Guid SessionId { get; init; }

    /// <summary>
    /// Тип протокола (TCP или HTTP) - определяет какой ProxyEntry порт использовать.
    /// </summary>
    public required SessionProtocol SessionProtocol { get; init; }

    /// <summary>
    /// Время создания сессии.
    /// </summary>
    public required DateTimeOffset CreatedAt { get; init; }

    /// <summary>
    /// Время жизни сессии. По истечении handshake требуется заново.
    /// </summary>
    public required TimeSpan Ttl { get; init; }

    /// <summary>
    /// ID proxy-entry сервера, обслуживающего этот туннель.
    /// </summary>
    public required string ProxyEntryId { get; init; }

    /// <summary>
    /// Хэш лицензии/устройства для группировки сессий (квоты, биллинг).
    /// </summary>
    public required string HardwareThumbprint { get; init; }

    /// <summary>
    /// FK к таблице Licenses. Для запросов типа "все сессии лицензии X" или "найти дубликаты пользователя".
    /// </summary>
    public Guid? LicenseId { get; init; } = null;
}
