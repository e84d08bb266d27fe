/*
 * Contract that asynchronously maps a tunnel alias to its tunnel id, yielding null when the alias
 * matches no tunnel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.ProxyEntry.Infrastructure.Contracts;

public interface ITunnelAliasResolver
{
    Task<Guid?> ResolveAliasToTunnelIdAsync(TunnelAlias alias, CancellationToken cancellationToken = default);
}
