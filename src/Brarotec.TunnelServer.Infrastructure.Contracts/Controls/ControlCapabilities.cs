namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

/// <summary>
/// Capability names exchanged as strings; the values go on the wire and must stay unchanged.
/// </summary>
public static class ControlCapabilities
{
    /// <summary>Remote Control 业务控制能力。</summary>
    public const string ControlV1 = "control-v1";

    /// <summary>服务端下发 start_tunnel 的能力。</summary>
    public const string RemoteStartV1 = "remote-start-v1";

    /// <summary>服务端下发 restart_tunnel 的能力。</summary>
    public const string RestartV1 = "restart-v1";
}
