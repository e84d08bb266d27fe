/*
 * Values 1, 2 and 4 are distinct powers of two; zero names no protocol.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts;

public enum SessionProtocol
{
    Http = 1,
    Tcp = 2,
    Udp = 4,
}
