using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// Информация об ошибке в ответе API v2.
/// </summary>
public class ErrorInfo
{
    /// <summary>
    /// Код ошибки.
    /// </summary>
    public ErrorCode Code { get; set; }

    /// <summary>
    /// Подробности ошибки.
    /// </summary>
    public string? Details { get; set; }

    /// <summary>
    /// Дополнительные данные об ошибке.
    /// </summary>
    public Dictionary<string, string>? Metadata { get; set; }

    /// <summary>
    /// Идентификатор трассировки запроса.
    /// </summary>
    public string? TraceId { get; set; }

    /// <summary>
    /// Сообщение об ошибке.
    /// </summary>
    public string Message { get; set; } = string.Empty;
}
