using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// Стандартный формат ответа API v2.
/// </summary>
public class ApiResponseV2<TData>
{
    /// <summary>
    /// Успешность операции.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Данные ответа (при успехе).
    /// </summary>
    public TData? Data { get; set; }

    /// <summary>
    /// Информация об ошибке (при неудаче).
    /// </summary>
    public ErrorInfo? Error { get; set; }

    /// <summary>
    /// Статус версии клиента (NullOrUpToDate, OutdatedMinor, OutdatedMajor).
    /// Предупреждение о необходимости обновления (soft enforcement).
    /// </summary>
    public ClientVersionStatus VersionStatus { get; set; }

    /// <summary>
    /// Временная метка ответа (UTC).
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Версия API (всегда "v2").
    /// </summary>
    public string ApiVersion { get; set; } = "v2";
}
