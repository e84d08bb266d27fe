/*
 * Message that opens a tunnel for a session with a token, optional pool details and capability
 * names.
 */
namespace Brarotec.ProxyEntry.Infrastructure.Contracts;

public sealed class OpenTunnelMessage
{
    public required Guid SessionId { get; init; }
    public required string Token { get; init; }
    public int? PoolSize { get; init; }
    public int? ConnectionIndex { get; init; }
    public string[] Capabilities { get; init; } = [];
}
