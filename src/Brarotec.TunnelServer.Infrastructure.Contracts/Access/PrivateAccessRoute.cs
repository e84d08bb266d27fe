/*
 * Value record locating a machine's tunnel session through a relay URI and zone; AgentRunId is
 * Guid.Empty when omitted.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Access;

public sealed record PrivateAccessRoute(
    Guid MachineId,
    Guid TunnelId,
    Guid SessionId,
    Guid EntryBootId,
    long AttachGeneration,
    string RelayUri,
    string Zone,
    Guid AgentRunId = default);
