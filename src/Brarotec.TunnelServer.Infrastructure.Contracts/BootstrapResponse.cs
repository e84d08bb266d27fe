/*
 * Reply data with init-only properties: creators must set TcpEndpoint, Token and Ttl, and Version
 * is optional.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts;

public sealed class BootstrapResponse
{
    public required string TcpEndpoint { get; init; }
    public required string Token { get; init; }
    public required int Ttl { get; init; }
    /// <summary>
    /// Stays "1.0" unless the initializer sets it.
    /// </summary>
    public string Version { get; init; } = "1.0";
}
