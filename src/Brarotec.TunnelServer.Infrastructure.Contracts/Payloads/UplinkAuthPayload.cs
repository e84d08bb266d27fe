using System.ComponentModel.DataAnnotations;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Payloads;

/// <summary>
/// Represents the uplink authentication payload used when establishing a TCP tunnel session.
/// Contains the authentication token, session and host identification, protocol details, and optional additional metadata.
/// </summary>
public sealed class UplinkAuthPayload
{
    /// <summary>
    /// Gets the authentication token.
    /// </summary>
    [Required]
    public required string Token { get; init; }

    /// <summary>
    /// Unique session identifier for this tunnel.
    /// </summary>
    [Required]
    public required Guid SessionId { get; init; }

    /// <summary>
    /// The public host (domain/IP) this tunnel is assigned to.
    /// </summary>
    [Required]
    public required string PublicHost { get; init; }

    /// <summary>
    /// Stable identifier of the tunnel.
    /// </summary>
    [Required]
    public required Guid TunnelId { get; init; }

    /// <summary>
    /// Gets the version of the client that is attempting to establish the tunnel connection.
    /// </summary>
    public string ClientVersion { get; init; } = "unknown";

    /// <summary>
    /// Gets the tunnel communication protocol type.
    /// </summary>
    [Required]
    public required SessionProtocol Protocol { get; init; }

    /// <summary>
    /// Hardware thumbprint used to identify the client device for session tracking or security verification.
    /// </summary>
    [Required]
    public required string HardwareThumbprint { get; init; }

    /// <summary>
    /// Optional public TCP port used by raw public TCP forwarding.
    /// </summary>
    public int? PublicTcpPort { get; init; }

    /// <summary>
    /// Optional CIDR allow-list enforced at the TCP gateway.
    /// </summary>
    public IReadOnlyList<string>? IpAllowCidrs { get; init; }

    /// <summary>
    /// Optional server-side secret token for V3 private SSH gateway auth.
    /// </summary>
    public string? ServerToken { get; init; }

    /// <summary>
    /// Opt-in V3 private SSH authorization for the publicly exposed SSH listener.
    /// </summary>
    public bool RequirePrivateSsh { get; init; }

    /// <summary>
    /// Not marked required, so payloads that omit it deserialize with the opt-in off.
    /// </summary>
    public bool RequirePrivateAccessV2 { get; init; }
}
