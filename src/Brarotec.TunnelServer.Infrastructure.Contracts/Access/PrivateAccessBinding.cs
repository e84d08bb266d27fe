using System;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Access;

/// <summary>
/// FFI-neutral binding proposed by a backend protection adapter and compared by
/// every endpoint. Optional addressing is existence-only; the binding never
/// reveals which field differed or whether a protected endpoint exists.
/// </summary>
/// <param name="MachineId">Private machine identity.</param>
/// <param name="LicenseId">Private license identity.</param>
/// <param name="PolicyRevision">Last admitted policy revision.</param>
/// <param name="AuthRevision">Greatest admitted authority revision.</param>
/// <param name="AgentRunId">Distributed role-5 run for agent control tuning, or zero for public sessions.</param>
public sealed record PrivateAccessBinding(
    Guid MachineId,
    Guid LicenseId,
    long PolicyRevision,
    long AuthRevision,
    Guid AgentRunId = default);
