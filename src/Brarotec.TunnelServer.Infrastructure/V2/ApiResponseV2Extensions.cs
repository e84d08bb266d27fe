using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;

/// <summary>
/// Методы расширения для <see cref="ApiResponseV2{TData}"/> — создание стандартных успешных и ошибочных ответов.
/// </summary>
public static class ApiResponseV2Extensions
{
    /// <summary>
    /// Создаёт успешный ответ для указанных данных.
    /// </summary>
    public static ApiResponseV2<T> Success<T>(T data) => new()
    {
        Success = true,
        Data = data,
        Error = null,
        Timestamp = DateTimeOffset.UtcNow,
        ApiVersion = "v2"
    };

    /// <summary>
    /// Создаёт ошибочный ответ из готового объекта <see cref="ErrorInfo"/>.
    /// </summary>
    public static ApiResponseV2<T> Error<T>(ErrorInfo error) => new()
    {
        Success = false,
        Data = default,
        Error = error,
        Timestamp = DateTimeOffset.UtcNow,
        ApiVersion = "v2"
    };

    /// <summary>
    /// Создаёт ошибочный ответ по коду, сообщению и необязательным деталям.
    /// </summary>
    public static ApiResponseV2<T> Error<T>(ErrorCode code, string message, string? details = null) => Error<T>(new ErrorInfo
    {
        Code = code,
        Message = message,
        Details = details
    });
}
