/*
 * Contract for asynchronously finding the host currently active for a tunnel, or null.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Brarotec.ProxyEntry.Infrastructure.Contracts;

public interface ITunnelActiveHostResolver
{
    Task<string?> GetActiveHostAsync(Guid tunnelId, CancellationToken cancellationToken = default);
}
