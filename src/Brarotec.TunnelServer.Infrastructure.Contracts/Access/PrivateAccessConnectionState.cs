/*
 * Value record tying a connection to its user, tunnel, machine, policy and auth revisions and
 * authorization deadline; Revoked defaults to false.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Access;

public sealed record PrivateAccessConnectionState(
    Guid ConnectionId,
    Guid PrincipalUserId,
    Guid TunnelId,
    Guid MachineId,
    long PolicyRevision,
    long AuthRevision,
    DateTimeOffset AuthorizedUntil,
    bool Revoked = false);
