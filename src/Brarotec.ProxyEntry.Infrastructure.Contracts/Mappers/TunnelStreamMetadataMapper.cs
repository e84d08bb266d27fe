/*
 * Extension methods convert stream metadata between the string-based DTO and the enum-based model.
 * Protocol and capability names become enum values in one direction and text in the other, while
 * version, kind, method, path, host, trace id and thumbprint are copied unchanged. Parsing ignores
 * case, so "gzip" read in comes back out as "Gzip".
 */
using System;
using System.Linq;

namespace Brarotec.ProxyEntry.Infrastructure.Contracts.Mappers;

public static class TunnelStreamMetadataMapper
{
    public static TunnelStreamMetadata ToInfrastructure(this TunnelStreamMetadataDto dto)
    {
        if (dto is null) throw new ArgumentNullException(nameof(dto));

        // The parse result is ignored, so an unrecognized protocol string leaves protocol at the
        // enum default 0, which matches no named member.
        Enum.TryParse<StreamProtocol>(dto.Protocol, ignoreCase: true, out var protocol);

        StreamCapabilities capabilities = StreamCapabilities.None;
        foreach (var capsStr in dto.Capabilities)
        {
            // Each entry is parsed on its own and unknown names are skipped, so ["gzip",
            // "KeepAlive", "bogus"] gives Gzip|KeepAlive = 8|1 = 9.
            if (Enum.TryParse<StreamCapabilities>(capsStr, ignoreCase: true, out var flag))
            {
                capabilities |= flag;
            }
        }

        return new TunnelStreamMetadata
        {
            Version = dto.Version,
            Protocol = protocol,
            Capabilities = capabilities,
            Kind = dto.Kind,
            Method = dto.Method,
            PathAndQuery = dto.PathAndQuery,
            Host = dto.Host,
            TraceId = dto.TraceId,
            HardwareThumbprint = dto.HardwareThumbprint
        };
    }

    public static TunnelStreamMetadataDto ToDto(this TunnelStreamMetadata model)
    {
        if (model is null) throw new ArgumentNullException(nameof(model));

        // None is excluded because HasFlag(None) is true for every value; named flags come out in
        // declaration order, so 9 yields ["KeepAlive", "Gzip"], and set bits with no named member
        // are dropped.
        var capsFlags = Enum.GetValues<StreamCapabilities>()
            .Where(flag => flag != StreamCapabilities.None && model.Capabilities.HasFlag(flag));

        var capsStrings = capsFlags.Select(flag => flag.ToString()).ToArray();

        return new TunnelStreamMetadataDto
        {
            Version = model.Version,
            Protocol = model.Protocol.ToString(),
            Capabilities = capsStrings,
            Kind = model.Kind,
            Method = model.Method,
            PathAndQuery = model.PathAndQuery,
            Host = model.Host,
            TraceId = model.TraceId,
            HardwareThumbprint = model.HardwareThumbprint
        };
    }
}
