using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;
/// <summary>
/// Событие Redis на активацию лицензии в таблицах LicenseInfo и ActiveTunnel.
/// Channel: license-activated
/// </summary>
public sealed record LicenseActivatedEvent
{
    /// <summary>
    /// Published on the license-activated channel; all members are required, so subscribers can
    /// rely on every field being present when deserializing.
    /// </summary>
    public required Guid LicenseId { get; init; }
    /// <summary>
    /// This event carries the secret key in plain form to every subscriber of the channel.
    /// </summary>
    public required string SecretKey { get; init; }
    public required string HardwareThumbprint { get; init; }
    /// <summary>
    /// Tier travels as a string; RedisTtl.GetSessionTtl treats only "Free" or null as the free
    /// tier, so any other spelling gets the paid session TTL.
    /// </summary>
    public required string Tier { get; init; }
    public required DateTimeOffset ActivatedAtUtc { get; init; }
}

/// <summary>
/// Событие Redis на регистрацию активного туннеля в таблице ActiveTunnel.
/// Содержит ключ tunnel:{tunnelId}:activehost.
/// Channel: active-tunnel-registered
/// </summary>
public sealed record ActiveTunnelInfo(Guid SessionId, Guid TunnelId, string HardwareThumbprint, SessionProtocol Protocol);
