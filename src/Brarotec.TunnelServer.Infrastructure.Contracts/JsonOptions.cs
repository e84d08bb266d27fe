using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Shared JSON serialization options for the entire protocol.
/// This ensures that the .NET client and server stay in sync with exactly how
/// the configuration, rate limits, and domain mappings are encoded.
/// </summary>
public static class JsonOptions
{
    /// <summary>
    /// One shared instance so client and server encode identically; mutating it after first use
    /// throws, so derive a copy for any variant. Unknown members are skipped, so a newer peer can
    /// add fields without breaking an older reader.
    /// </summary>
    public static readonly JsonSerializerOptions Default = new()
    {
        // The C# PascalCase scheme typically requires matching server/client naming conventions.
        PropertyNamingPolicy = null, // Use exact PascalCase property names as defined in DTOs
        WriteIndented = false, // Keep controlled messages compact on the wire
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip
    };
}
