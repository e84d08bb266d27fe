using System.ComponentModel.DataAnnotations;
using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// Расширенная информация о лимитах тарифа для handshake v2.
/// </summary>
public class TierLimitsInfo
{
    /// <summary>
    /// Максимум туннелей для тарифа.
    /// </summary>
    public int MaxTunnels { get; set; }

    /// <summary>
    /// Максимум запросов в секунду.
    /// </summary>
    public int MaxRps { get; set; }

    /// <summary>
    /// Дневной лимит трафика (МБ).
    /// </summary>
    public int DailyTrafficMb { get; set; }

    /// <summary>
    /// Максимум часов для одной сессии.
    /// </summary>
    public int SessionMaxHours { get; set; }

    /// <summary>
    /// Суммарный дневной лимит часов по всем сессиям.
    /// </summary>
    public int DailySessionHours { get; set; }
}

/// <summary>
/// Данные handshake v2 при успехе.
/// </summary>
public class HandshakeDataV2
{
    /// <summary>
    /// Идентификатор созданной сессии.
    /// </summary>
    public Guid SessionId { get; set; }

    /// <summary>
    /// Токен для использования в proxy-entry.
    /// </summary>
    public string Token { get; set; } = string.Empty;

    /// <summary>
    /// Endpoint прокси-узла для подключения клиента.
    /// </summary>
    public string Endpoint { get; set; } = string.Empty;

    /// <summary>
    /// Информация о выбранной лицензии/туннеле.
    /// </summary>
    public LicenseEndpointV2 License { get; set; } = null!;

    /// <summary>
    /// Уровень обслуживания клиента (тарифа).
    /// </summary>
    public ClientTier Tier { get; set; }

    /// <summary>
    /// Подробные лимиты для тарифа.
    /// </summary>
    public TierLimitsInfo Limits { get; set; } = null!;
}

/// <summary>
/// Запрос handshake API v2.
/// </summary>
public class HandshakeRequestV2
{
    /// <summary>
    /// Опциональный ID выбранной лицензии клиента. Если null или пустой - backend выберет автоматически.
    /// </summary>
    public Guid? SelectedLicenseId { get; set; }

    /// <summary>
    /// Hardware ID client machine (StableMachineId) для computed HardwareThumbprint (SHA256 + validation).
    /// Required field - never null or empty.
    /// </summary>
    [Required]
    public string HardwareThumbprint { get; set; } = string.Empty;

    /// <summary>
    /// Clien version
    /// </summary>
    [Required]
    public string ClientVersion { get; set; } = string.Empty;

    /// <summary>
    /// Тип протокола: TCP или HTTP. Сервер валидирует.
    /// </summary>
    [Required]
    public SessionProtocol Protocol { get; set; }

    /// <summary>
    /// Форсированная замена: закрыть существующие сессии и создать новую.
    /// false = отклонить с CONFLICT, true = закрыть старые и создать новую.
    /// </summary>
    public bool ForceReplace { get; set; }

    /// <summary>
    /// Optional tunnel id sent with the handshake; it is nullable, so requests that omit it still
    /// bind. Nothing in this contract says how it combines with SelectedLicenseId, so keep both
    /// nullable when extending the request.
    /// </summary>
    public Guid? TunnelId { get; set; }
}

/// <summary>
/// Ответ handshake API v2.
/// </summary>
public class HandshakeResponseV2 : ApiResponseV2<HandshakeDataV2>
{
}
