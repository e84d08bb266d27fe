/*
 * Defines the data shapes exchanged around private SSH access to registered machines. Connection
 * requests and renewals are answered with a relay URI, a consumer ticket and two expiry times.
 * Machine registration and agent attach requests carry a credential secret, and listings return
 * machines with their services. Several types override ToString so that tickets, bind permits and
 * credential secrets never appear in the resulting text. AccessVocabulary supplies the string
 * constants used as defaults across these types and checks machine names and client modes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Brarotec.Contracts.Access;

public sealed class CreateAccessConnectionRequest
{
    public string ClientMode { get; set; } = AccessVocabulary.NativeSsh;
    public string? ReportedOsUser { get; set; }
}

public sealed class AccessConnectionResponse
{
    public Guid ConnectionId { get; set; }
    public string RelayUri { get; set; } = "";
    public Guid MachineId { get; set; }
    public Guid TunnelId { get; set; }
    public string ConsumerTicket { get; set; } = "";
    public DateTimeOffset ExpiresAt { get; set; }
    public DateTimeOffset LeaseExpiresAt { get; set; }
    /// <summary>
    /// Only the ConnectionId is printed and ConsumerTicket is left out, so interpolating or logging
    /// the object does not show the ticket.
    /// </summary>
    public override string ToString() => $"AccessConnectionResponse({ConnectionId}, ticket redacted)";
}

public sealed class RenewAccessConnectionRequest
{
    public string ConsumerTicket { get; set; } = "";
    public override string ToString() => "RenewAccessConnectionRequest(ticket redacted)";
}
public sealed class AccessAuthorizationLeaseMessage
{
    /// <summary>
    /// Type is preset to a fixed literal naming this message kind, so senders need not set it
    /// themselves.
    /// </summary>
    public string Type { get; set; } = "authorization-lease";
    public string Ticket { get; set; } = "";
    public override string ToString() => "AccessAuthorizationLeaseMessage(ticket redacted)";
}
public sealed class RegisterAccessMachineRequest
{
    public Guid MachineId { get; set; }
    public Guid LicenseId { get; set; }
    public Guid CredentialId { get; set; }
    public string Name { get; set; } = "";
    public string CredentialSecret { get; set; } = "";
    public string? OperatingSystem { get; set; }
    public string? AgentVersion { get; set; }
    /// <summary>
    /// When a request leaves them unset, these defaults point at port 22 on the loopback address,
    /// the usual SSH endpoint on the machine itself.
    /// </summary>
    public string BackendHost { get; set; } = "127.0.0.1";
    public int BackendPort { get; set; } = 22;
    public override string ToString() => $"RegisterAccessMachineRequest({MachineId}, credential redacted)";
}

public sealed class RegisterAccessMachineResponse
{
    public bool Preparing { get; set; }
    /// <summary>
    /// Both nested objects start as empty instances, so they are not null unless a caller or
    /// deserializer assigns null.
    /// </summary>
    public AccessMachineDto Machine { get; set; } = new();
    public AccessServiceDto Service { get; set; } = new();
}

public sealed class AccessMachineDto
{
    public Guid MachineId { get; set; }
    public string Name { get; set; } = "";
    public long Version { get; set; }
    /// <summary>
    /// Presence starts as Unknown; the vocabulary also defines Online and Offline for it.
    /// </summary>
    public string Presence { get; set; } = AccessVocabulary.Unknown;
    public long AuthRevision { get; set; }
    public string? OperatingSystem { get; set; }
    public string? AgentVersion { get; set; }
    public string? Region { get; set; }
    public double? LatencyMilliseconds { get; set; }
    public DateTimeOffset? LastSeenAt { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? RevokedAt { get; set; }
    public List<AccessServiceDto> Services { get; set; } = [];
}

public sealed class AccessServiceDto
{
    public Guid TunnelId { get; set; }
    public Guid MachineId { get; set; }
    public Guid LicenseId { get; set; }
    public string ServiceKey { get; set; } = AccessVocabulary.Ssh;
    public string Kind { get; set; } = AccessVocabulary.Ssh;
    public string AccessMode { get; set; } = AccessVocabulary.Private;
    public long PolicyRevision { get; set; }
    public string Presence { get; set; } = AccessVocabulary.Unknown;
    public string Reachability { get; set; } = AccessVocabulary.Unknown;
    /// <summary>
    /// Unlike RegisterAccessMachineRequest, backend host and port have no usable defaults here: the
    /// host starts empty and the port at 0.
    /// </summary>
    public string BackendHost { get; set; } = "";
    public int BackendPort { get; set; }
    public bool BrowserEnabled { get; set; }
    public List<string> ClientModes { get; set; } = [];
}

public sealed class AccessMachinesResponse
{
    public List<AccessMachineDto> Machines { get; set; } = [];
    public string? NextCursor { get; set; }
}

public sealed class RenameAccessMachineRequest
{
    public string Name { get; set; } = "";
    public long Version { get; set; }
}

public sealed class AccessAgentAttachRequest
{
    public Guid MachineId { get; set; }
    public Guid TunnelId { get; set; }
    public Guid CredentialId { get; set; }
    public Guid AgentRunId { get; set; }
    public string CredentialSecret { get; set; } = "";
    public override string ToString() => $"AccessAgentAttachRequest({MachineId}, credential redacted)";
}

public sealed class AccessBindPermitResponse
{
    public string BindPermit { get; set; } = "";
    public Guid MachineId { get; set; }
    public Guid TunnelId { get; set; }
    public Guid LicenseId { get; set; }
    public DateTimeOffset ExpiresAt { get; set; }
    public override string ToString() => $"AccessBindPermitResponse({TunnelId}, permit redacted)";
}

public sealed class AccessAccountAuthConfig
{
    public string Authority { get; set; } = "";
    public string ClientId { get; set; } = "";
}

public static partial class AccessVocabulary
{
    public const string Capability = "private-access-v2";
    public const string Ssh = "ssh";
    public const string Private = "private";
    public const string NativeSsh = "native-ssh";
    public const string BrowserSsh = "browser-ssh";
    public const string Owner = "owner";
    public const string Grant = "grant";
    public const string Online = "online";
    public const string Offline = "offline";
    public const string Unknown = "unknown";
    public const string AgentScheme = "AccessAgent";
    public const string ManagedCertificate = "managed-certificate";
    /// <summary>
    /// Null yields false instead of throwing; any other value must match NamePattern as a whole
    /// string.
    /// </summary>
    public static bool IsMachineName(string? value)
    {
        return value is not null && NamePattern().IsMatch(value);
    }

    public static string NormalizeName(string value)
    {
        // Null or invalid names throw ArgumentException. Since only ASCII letters can pass,
        // invariant lowercasing is enough, for example Web-01 becomes web-01.
        if (!IsMachineName(value)) throw new ArgumentException("Machine name must start with a letter and contain up to 63 ASCII letters, digits or hyphens.", nameof(value));
        return value.ToLowerInvariant();
    }

    /// <summary>
    /// This is an exact, case-sensitive comparison against the two client-mode constants, so
    /// native-SSH or an empty string gives false.
    /// </summary>
    public static bool IsClientMode(string value) => value is NativeSsh or BrowserSsh;

    /// <summary>
    /// The pattern takes one letter, then optionally up to 61 letters, digits or hyphens followed
    /// by a final letter or digit. That allows 1 to 63 characters with no trailing hyphen, so a-b
    /// matches and a- does not. \z rejects a trailing newline that $ would allow.
    /// </summary>
    [GeneratedRegex(@"\A[a-zA-Z](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?\z", RegexOptions.CultureInvariant)]
    private static partial Regex NamePattern();
}
