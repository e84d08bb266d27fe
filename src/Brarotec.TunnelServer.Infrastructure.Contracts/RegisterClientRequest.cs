namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Registration body a client sends to claim a session tier for its device; every field is
/// required.
/// </summary>
public sealed class RegisterClientRequest
{
    /// <summary>
    /// A unique hardware-bound thumbprint used by ECS to link the device to a session.
    /// </summary>
    public required string HardwareThumbprint { get; init; }

    /// <summary>
    /// The 32-char Secret Key used to claim the session tier from ECS.
    /// </summary>
    public required string SecretKey { get; init; }

    /// <summary>
    /// Device metadata for admin visibility in the ECS dashboard.
    /// </summary>
    public required string OsDescription { get; init; }

    /// <summary>
    /// The OS architecture (X64, Arm64, etc.) for Arch Mismatch troubleshooting.
    /// </summary>
    public required string OsArchitecture { get; init; }
}

/// <summary>
/// Tier is nullable, so a failed registration can omit it; read Message for the reason.
/// </summary>
public sealed class RegisterClientResponse
{
    public required bool Success { get; init; }
    public required string Message { get; init; }
    public ClientTier? Tier { get; init; }
}
