using System.Diagnostics.CodeAnalysis;
using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Normalized tunnel alias representation (subdomain, custom domain, or TCP port).
/// </summary>
public sealed record TunnelAlias
{
    /// <summary>
    /// Type of tunnel alias.
    /// </summary>
    public required TunnelAliasType Type { get; init; }

    /// <summary>
    /// Primary alias value (subdomain string, domain name, or port number as string).
    /// </summary>
    public required string Value { get; init; }

    /// <summary>
    /// Whether this is the primary alias for display purposes.
    /// </summary>
    public bool IsPrimary { get; init; }

    /// <summary>
    /// Creates a UUID or human-readable subdomain alias.
    /// </summary>
    public static TunnelAlias FromSubdomain(string subdomain, bool isUuid, bool isPrimary = false)
    {
        // Null, empty or whitespace subdomains throw; any other string is stored as given, without
        // trimming or format checks.
        ArgumentException.ThrowIfNullOrWhiteSpace(subdomain);

        return new TunnelAlias
        {
            Type = isUuid ? TunnelAliasType.UuidSubdomain : TunnelAliasType.HumanSubdomain,
            Value = subdomain,
            IsPrimary = isPrimary
        };
    }

    /// <summary>
    /// Creates a custom domain alias (e.g., api.example.com).
    /// </summary>
    public static TunnelAlias FromCustomDomain(string domain, bool isPrimary = false)
    {
        // Same rule as subdomains: only blank input is rejected, the domain is kept verbatim.
        ArgumentException.ThrowIfNullOrWhiteSpace(domain);

        return new TunnelAlias
        {
            Type = TunnelAliasType.CustomDomain,
            Value = domain,
            IsPrimary = isPrimary
        };
    }

    /// <summary>
    /// Creates a TCP port alias (e.g., tcp://:12345).
    /// </summary>
    public static TunnelAlias FromTcpPort(int port, bool isPrimary = false)
    {
        // Accepts 1024 to 65535 inclusive; 1023 and 65536 throw, so well-known ports can never
        // become an alias.
        if (port < 1024 || port > 65535)
        {
            throw new ArgumentOutOfRangeException(nameof(port), port, "Port must be between 1024 and 65535");
        }

        return new TunnelAlias
        {
            Type = TunnelAliasType.TcpPort,
            Value = port.ToString(),
            IsPrimary = isPrimary
        };
    }

    /// <summary>
    /// Try to parse the port number from a TCP port alias.
    /// </summary>
    public bool TryGetPort([NotNullWhen(true)] out int port)
    {
        // Non-TCP aliases and values that do not parse as int both return false with port 0. Value
        // is only range-checked when built by FromTcpPort; a record set directly may hold any
        // text.
        if (Type == TunnelAliasType.TcpPort && int.TryParse(Value, out port))
        {
            return true;
        }

        port = 0;
        return false;
    }

    /// <summary>
    /// Get the display representation of this alias for UI purposes.
    /// </summary>
    public string ToDisplayString()
    {
        // Both subdomain kinds append the same relay suffix; unknown types fall back to
        // "Type:Value" instead of throwing.
        return Type switch
        {
            TunnelAliasType.UuidSubdomain => $"{Value}.relay.example",
            TunnelAliasType.HumanSubdomain => $"{Value}.relay.example",
            TunnelAliasType.CustomDomain or TunnelAliasType.CustomDomainApex or TunnelAliasType.CustomDomainSubdomain => Value,
            TunnelAliasType.TcpPort => $"tcp://:{Value}",
            _ => $"{Type}:{Value}"
        };
    }

    /// <summary>
    /// Check if this is a UUID subdomain.
    /// </summary>
    public bool IsUuidSubdomain => Type == TunnelAliasType.UuidSubdomain;

    /// <summary>
    /// Check if this is a human-readable subdomain.
    /// </summary>
    public bool IsHumanSubdomain => Type == TunnelAliasType.HumanSubdomain;

    /// <summary>
    /// Check if this is a custom domain.
    /// </summary>
    public bool IsCustomDomain => Type == TunnelAliasType.CustomDomain;

    /// <summary>
    /// Check if this is a TCP port.
    /// </summary>
    public bool IsTcpPort => Type == TunnelAliasType.TcpPort;
}
