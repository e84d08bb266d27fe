namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2;
using Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Результат license discovery операции
/// </summary>
public sealed class LicenseDiscoveryResult
{
    /// <summary>
    /// Список доступных лицензий
    /// </summary>
    public required List<LicenseEndpointInfo> AvailableLicenses { get; init; }

    /// <summary>
    /// Список отклоненных лицензий с причинами
    /// </summary>
    public required List<RejectedLicense> RejectedLicenses { get; init; }

    /// <summary>
    /// Код ошибки discovery операции
    /// </summary>
    public required DiscoveryErrorCode ErrorCode { get; init; }

    /// <summary>
    /// Человекочитаемое сообщение об ошибке (если есть)
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Создает успешный результат
    /// </summary>
    public static LicenseDiscoveryResult Success(
        List<LicenseEndpointInfo> availableLicenses,
        List<RejectedLicense> rejectedLicenses) => new()
    {
        AvailableLicenses = availableLicenses,
        RejectedLicenses = rejectedLicenses,
        ErrorCode = DiscoveryErrorCode.None,
        ErrorMessage = null
    };

    /// <summary>
    /// Создает результат ошибки
    /// </summary>
    public static LicenseDiscoveryResult Failed(
        List<RejectedLicense> rejectedLicenses,
        DiscoveryErrorCode errorCode,
        string errorMessage) => new()
    {
        AvailableLicenses = [],
        RejectedLicenses = rejectedLicenses,
        ErrorCode = errorCode,
        ErrorMessage = errorMessage
    };

    /// <summary>
    /// Создает результат когда лицензий не найдено вообще
    /// </summary>
    public static LicenseDiscoveryResult NoLicenses() => new()
    {
        AvailableLicenses = [],
        RejectedLicenses = [],
        ErrorCode = DiscoveryErrorCode.NoLicenses,
        ErrorMessage = "No licenses registered for this account"
    };
}
