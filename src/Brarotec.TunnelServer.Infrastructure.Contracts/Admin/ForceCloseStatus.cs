/*
 * Result codes for a forced close: closed, target missing, already closed, or failed.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts.Admin;

public enum ForceCloseStatus
{
    Closed,
    NotFound,
    AlreadyClosed,
    Failed
}
