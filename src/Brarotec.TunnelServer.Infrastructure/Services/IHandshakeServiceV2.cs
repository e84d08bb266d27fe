using System.Threading.Tasks;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Services;

/// <summary>
/// 握手服务
/// </summary>
public interface IHandshakeServiceV2
{
    /// <summary>
    /// 执行握手
    /// </summary>
    Task<Brarotec.TunnelServer.Infrastructure.Contracts.V2.HandshakeResponseV2> PerformHandshakeAsync(
        Brarotec.TunnelServer.Infrastructure.Contracts.V2.HandshakeRequestV2 request,
        System.Threading.CancellationToken cancellationToken = default);
}
