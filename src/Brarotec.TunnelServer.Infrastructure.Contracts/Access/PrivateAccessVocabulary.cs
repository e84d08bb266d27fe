/*
 * Shared string constants for the private-access capability, token audience and operation names,
 * plus builders for per-id prefixed keys.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Access;

public static class PrivateAccessVocabulary
{
    public const string Capability = "private-access-v2";
    public const string Audience = "xtunnel-private-access";
    public const string AgentBind = "private-agent-bind";
    public const string ConsumerConnect = "private-consumer-connect";
    public const string ConsumerRenew = "private-consumer-renew";

    /// <summary>
    /// Keys use the D format, so each is the prefix followed by a hyphenated, 36-character
    /// lowercase GUID.
    /// </summary>
    public static string RouteKey(Guid id) => $"private-access:route:{id:D}";
    public static string ConnectionKey(Guid id) => $"private-access:connection:{id:D}";
}
