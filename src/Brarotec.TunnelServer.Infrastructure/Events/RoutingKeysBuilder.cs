/*
 * Builds the message routing key strings for session and tunnel lifecycle events from a session
 * protocol, plus fixed keys for license revocation and proxy entry heartbeats.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Events;

public static class RoutingKeysBuilder
{
    /// <summary>
    /// Only SessionProtocol.Http selects the http key; every other protocol value falls through to
    /// the tcp key, and the other protocol-based builders below follow the same rule.
    /// </summary>
    public static string BuildCreated(SessionProtocol sessionProtocol) => sessionProtocol switch
    {
        SessionProtocol.Http => "session.http.created",
        _ => "session.tcp.created"
    };
    public static string BuildClosed(SessionProtocol sessionProtocol) => sessionProtocol switch
    {
        SessionProtocol.Http => "session.http.closed",
        _ => "session.tcp.closed"
    };
    
    public static string BuildRevoked() => "license.revoked";
    
    public static string BuildTunnelAttached(SessionProtocol sessionProtocol) => sessionProtocol switch
    {
        SessionProtocol.Http => "tunnel.http.attached",
        _ => "tunnel.tcp.attached"
    };
    
    public static string BuildTunnelDetached(SessionProtocol sessionProtocol) => sessionProtocol switch
    {
        SessionProtocol.Http => "tunnel.http.detached",
        _ => "tunnel.tcp.detached"
    };
    
    public static string BuildProxyEntryHeartbeat() => "proxyentry.heartbeat";
}
