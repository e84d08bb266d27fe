namespace Brarotec.TunnelServer.Infrastructure.Contracts.Access;

/// <summary>
/// Record of the machine, license and the policy and auth revisions a private-access agent was
/// bound under; AgentRunId defaults to Guid.Empty when not given.
/// </summary>
public sealed record PrivateAccessBinding(
    Guid MachineId,
    Guid LicenseId,
    long PolicyRevision,
    long AuthRevision,
    Guid AgentRunId = default);
