using System.Threading.Tasks;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Services;

/// <summary>
/// 许可证端点服务
/// </summary>
public interface ILicenseEndpointServiceV2
{
    /// <summary>
    /// 获取可用端点
    /// </summary>
    Task<Brarotec.TunnelServer.Infrastructure.Contracts.V2.GetAvailableEndpointsResponseV2>
        GetAvailableEndpointsAsync(
            Brarotec.TunnelServer.Infrastructure.Contracts.V2.GetAvailableEndpointsRequestV2 request,
            System.Threading.CancellationToken cancellationToken = default);
}
