/*
 * Describes the messages for registering a private-access service and for issuing, reading and
 * revoking its connections. RegisterPrivateAccessServiceRequest is the shared base. The
 * bind-permit and connection issue requests and the returned connection context inherit its
 * tunnel, machine and license ids, its policy and auth revisions and its disabled flag, and add
 * their own fields. The context mirrors the connection issue request except for AuthorizedUntil.
 */
using System.ComponentModel.DataAnnotations;

namespace Brarotec.Contracts.Access;

/// <summary>
/// Left unsealed because three classes below derive from it.
/// </summary>
public class RegisterPrivateAccessServiceRequest
{
    public Guid TunnelId { get; set; }
    public Guid MachineId { get; set; }
    public Guid LicenseId { get; set; }
    public long PolicyRevision { get; set; }
    public long AuthRevision { get; set; }
    public bool Disabled { get; set; }
}

public sealed class IssueAccessBindPermitRequest : RegisterPrivateAccessServiceRequest
{
    public Guid AgentRunId { get; set; }
}

public sealed class IssueAccessConnectionRequest : RegisterPrivateAccessServiceRequest
{
    public Guid ConnectionId { get; set; }
    public Guid PrincipalUserId { get; set; }
    public string ClientMode { get; set; } = AccessVocabulary.NativeSsh;
    public DateTimeOffset AuthorizedUntil { get; set; }
    public string AuthorizationReason { get; set; } = AccessVocabulary.Owner;
    /// <summary>
    /// This nullable pair stays null by default, next to the Owner default for AuthorizationReason.
    /// </summary>
    public Guid? GrantId { get; set; }
    public long? GrantRevision { get; set; }
}

public sealed class ReadAccessConnectionContextRequest
{
    public string ConsumerTicket { get; set; } = "";
    /// <summary>
    /// The ticket is omitted from the string form.
    /// </summary>
    public override string ToString() => "ReadAccessConnectionContextRequest(ticket redacted)";
}

public sealed class AccessConnectionContext : RegisterPrivateAccessServiceRequest
{
    public Guid ConnectionId { get; set; }
    public Guid PrincipalUserId { get; set; }
    public string ClientMode { get; set; } = AccessVocabulary.NativeSsh;
    public string AuthorizationReason { get; set; } = AccessVocabulary.Owner;
    public Guid? GrantId { get; set; }
    public long? GrantRevision { get; set; }
}

public sealed class RevokeAccessConnectionsRequest
{
    public Guid TunnelId { get; set; }
    public long AuthRevision { get; set; }
    public long PolicyRevision { get; set; }
    public Guid? GrantId { get; set; }
    public long? GrantRevision { get; set; }
}
