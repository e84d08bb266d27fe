namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Capability string a client advertises to opt into auto-tunnel reuse; the value must stay fixed.
/// </summary>
public static class TunnelIdentityCapabilities
{
    /// <summary>
    /// Server may reuse a quarantined historical 1.9.11 tunnel when the same toolkit customer
    /// anchor explicitly confirms the same localhost route. Clients without this capability keep
    /// the old conservative behavior for Quarantine/ReplacementRequired, so old agents cannot be
    /// silently swapped onto a different reusable tunnel.
    /// </summary>
    public const string AutoTunnelV1 = "auto-tunnel-v1";
}
