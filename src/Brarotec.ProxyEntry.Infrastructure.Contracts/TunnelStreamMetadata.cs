using System;

namespace Brarotec.ProxyEntry.Infrastructure.Contracts;

/// <summary>
/// Хідер, яким обмінюються Frontend (сервер-ініціатор потоку до клієнта) та Клієнт.
/// </summary>
public sealed record TunnelStreamMetadata
{
    /// <summary>
    /// Внутрішній номер версії протоколу опису потоку.
    /// </summary>
    public int Version { get; init; } = 1;

    /// <summary>
    /// Протокол потоку на L7 (визначає як розпарсити Payload-байти всередині сесії).
    /// </summary>
    public required StreamProtocol Protocol { get; init; }

    /// <summary>
    /// Бітова маска поведінкових функцій (Gzip, Chunked, KeepAlive).
    /// </summary>
    public required StreamCapabilities Capabilities { get; init; }

    /// <summary>
    /// Вид потоку (HTTP, TCP або WebSocket).
    /// </summary>
    public required StreamKind Kind { get; init; }

    public string? Method { get; init; }

    public string? PathAndQuery { get; init; }

    public string? Host { get; init; }

    public string? TraceId { get; init; }

    public string? HardwareThumbprint { get; init; }
}

/// <summary>
/// DTO опису потоку.
/// Приймає рядки замість Enums.
/// </summary>
public sealed record TunnelStreamMetadataDto
{
    public int Version { get; init; } = 1;

    /// <summary>
    /// Parsed case-insensitively by the mapper. Text that does not parse becomes 0, which is not a
    /// named StreamProtocol.
    /// </summary>
    public required string Protocol { get; init; }

    /// <summary>
    /// Flag names combined by OR, so duplicates add nothing. Example: ["gzip", "Chunked"] becomes 8
    /// | 2 = 10.
    /// </summary>
    public string[] Capabilities { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Not required, unlike in the model, so when omitted it takes the default StreamKind.Http (0).
    /// </summary>
    public StreamKind Kind { get; init; }

    public string? Method { get; init; }

    public string? PathAndQuery { get; init; }

    public string? Host { get; init; }

    public string? TraceId { get; init; }

    public string? HardwareThumbprint { get; init; }
}
