/*
 * Tunnel availability states; Available is 0, so it is the default value.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts;

public enum TunnelStatus
{
    Available = 0,
    Busy = 1,
    Disabled = 2,
    Expired = 3
}
