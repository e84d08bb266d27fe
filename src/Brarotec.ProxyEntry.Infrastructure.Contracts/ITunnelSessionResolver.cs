/*
 * Contract that asynchronously finds the session id bound to a tunnel id, or null when none
 * exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brarotec.ProxyEntry.Infrastructure.Contracts;

public interface ITunnelSessionResolver
{
    Task<Guid?> ResolveTunnelIdToSessionIdAsync(Guid tunnelId, CancellationToken cancellationToken = default);
}
