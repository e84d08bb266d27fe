/*
 * How to react to a stream error: do nothing, stop for good, or retry keeping or clearing the
 * tunnel id.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts;

public enum StreamErrorHandling
{
    None,
    Terminal,
    RetryKeepingTunnelId,
    RetryClearingTunnelId
}
