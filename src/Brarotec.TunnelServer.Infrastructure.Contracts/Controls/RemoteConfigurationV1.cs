/*
 * JSON contracts for remote configuration version 1: a payload with backend and protocol settings,
 * a receipt, and a read request with its result. Every type refuses unknown JSON properties, and
 * every property is nullable, so an absent field reads as null.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Controls;

using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Disallow makes deserialization throw JsonException on any property not declared here, rather
/// than ignoring it.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class RemoteConfigurationPayload
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("expectedRevision")] public string? ExpectedRevision { get; init; }
    [JsonPropertyName("backend")] public string? Backend { get; init; }
    [JsonPropertyName("protocol")] public SessionProtocol? Protocol { get; init; }
    [JsonPropertyName("maxConcurrentTcpConnections")] public int? MaxConcurrentTcpConnections { get; init; }
}
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class RemoteConfigurationReceipt
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("state")] public string? State { get; init; }
    /// <summary>
    /// Null optional fields are left out when writing instead of being written as null; when
    /// reading, a missing field comes back as null.
    /// </summary>
    [JsonPropertyName("revision"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Revision { get; init; }
    [JsonPropertyName("reasonCode"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? ReasonCode { get; init; }
}
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class RemoteConfigurationRead
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("kind")] public string? Kind { get; init; }
    [JsonPropertyName("originalCommandId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Guid? OriginalCommandId { get; init; }
}
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed class RemoteConfigurationReadResult
{
    [JsonPropertyName("v")] public int? V { get; init; }
    [JsonPropertyName("kind")] public string? Kind { get; init; }
    [JsonPropertyName("availability")] public string? Availability { get; init; }
    /// <summary>
    /// In the read result, v, kind and availability are always written, even when null; the
    /// remaining fields are written only when set.
    /// </summary>
    [JsonPropertyName("originalCommandId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Guid? OriginalCommandId { get; init; }
    [JsonPropertyName("originalSessionId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public Guid? OriginalSessionId { get; init; }
    [JsonPropertyName("commandDigest"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? CommandDigest { get; init; }
    [JsonPropertyName("receipt"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public RemoteConfigurationReceipt? Receipt { get; init; }
    [JsonPropertyName("projection"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public RemoteConfigurationProjection? Projection { get; init; }
}
