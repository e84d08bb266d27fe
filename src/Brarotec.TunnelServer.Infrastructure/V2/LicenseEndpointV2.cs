using System.ComponentModel.DataAnnotations;
using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// Полная информация о лицензии для v2 API.
/// </summary>
public class LicenseEndpointV2
{
    /// <summary>
    /// Идентификатор лицензии.
    /// </summary>
    public Guid LicenseId { get; set; }

    /// <summary>
    /// Уровень обслуживания клиента (тариф).
    /// </summary>
    public ClientTier Tier { get; set; }

    /// <summary>
    /// TCP порт для лицензии (туннель может быть не создан).
    /// </summary>
    public int? TcpPort { get; set; }

    /// <summary>
    /// HTTP subdomain для лицензии (туннель может быть не создан).
    /// </summary>
    public string? HttpSubdomain { get; set; }

    /// <summary>
    /// Статус туннеля (None если не создан, иначе текущий статус).
    /// Позволяет клиенту проверить состояние до выполнения handshake.
    /// </summary>
    public TunnelStatus TunnelStatus { get; set; }

    /// <summary>
    /// Является ли лицензия default для пользователя.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Дата истечения подписки (null = бессрочная лицензия).
    /// </summary>
    public DateTimeOffset? ExpiresAt { get; set; }

    /// <summary>
    /// Причина недоступности лицензии (null если доступна).
    /// Для одиночного запроса endpoint информации - всегда null,
    /// т.к. этот endpoint не готовит к подключению.
    /// Используется только в GetAvailableEndpoints пакетном запросе.
    /// </summary>
    public string? UnavailabilityReason { get; set; }
}

/// <summary>
/// Запрос для получения доступных endpoints.
/// </summary>
public class GetAvailableEndpointsRequestV2
{
    /// <summary>
    /// Hardware ID client machine (StableMachineId) для computed HardwareThumbprint.
    /// Required field - never null or empty.
    /// </summary>
    [Required]
    public string HardwareThumbprint { get; set; } = string.Empty;

    /// <summary>
    /// Тип протокола для которого запрашиваются endpoints.
    /// </summary>
    [Required]
    public SessionProtocol Protocol { get; set; }

    /// <summary>
    /// Включать ли лицензии с занятым туннелем.
    /// Default: false (только свободные туннели).
    /// </summary>
    public bool IncludeBusy { get; set; } = false;
}

/// <summary>
/// Ответ с списком доступных endpoints.
/// </summary>
public class GetAvailableEndpointsResponseV2 : ApiResponseV2<List<LicenseEndpointV2>>
{
}
