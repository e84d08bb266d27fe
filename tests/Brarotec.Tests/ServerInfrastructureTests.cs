/*
 * Tests that the tunnel server's shared contracts produce fixed formats and values. They cover
 * Redis key shapes and their argument checks, session TTLs by tier with the ordering between TTLs,
 * message routing keys split by protocol, and the V2 API response and license discovery result
 * factories.
 */
using Brarotec.TunnelServer.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts.Events;
using Brarotec.TunnelServer.Infrastructure.Contracts.Redis;
using Brarotec.TunnelServer.Infrastructure.Contracts.V2;

namespace Brarotec.Tests;

public class ServerInfrastructureTests
{
    [Fact]
    public void RedisKeysHaveTheirFormats()
    {
        var id = Guid.NewGuid();

        // Keys use colon-separated segments, and ids appear in Guid's default format.
        Assert.Equal("tunnel:alias:tcp:40001", RedisKeys.AliasToTunnelId("tcp", "40001"));
        Assert.Equal($"tunnel:{id}:session", RedisKeys.TunnelIdToSessionId(id));
        Assert.Equal($"tunnel:{id}:activehost", RedisKeys.TunnelActiveHost(id));
        Assert.Equal($"sess:{id}", RedisKeys.Session(id));
        Assert.Equal($"sess:{id}:owner", RedisKeys.SessionOwner(id));
        Assert.Equal("sess:owner:entry-1", RedisKeys.SessionsByOwner("entry-1"));
        Assert.Equal(("sess:active:all", "sess:active:http", "sess:active:tcp"),
            (RedisKeys.AllActiveSessions(), RedisKeys.ActiveHttpSessions(), RedisKeys.ActiveTcpSessions()));
        Assert.Equal("sess:active:thumbprint:hw1", RedisKeys.SessionsByThumbprint("hw1"));
        Assert.Equal($"license_sessions:{id}", RedisKeys.SessionsByLicense(id));
        Assert.Equal("traffic:hw1:2024-03-05", RedisKeys.TrafficCounter("hw1", new DateOnly(2024, 3, 5)));
        // A DateTimeOffset gives the same daily key as its date, even just before midnight at
        // offset zero.
        Assert.Equal("traffic:hw1:2024-03-05", RedisKeys.TrafficCounter("hw1", new DateTimeOffset(2024, 3, 5, 23, 59, 0, TimeSpan.Zero)));
    }

    [Fact]
    public void RedisKeysRefuseBlankInputs()
    {
        // Blank or null parts throw an ArgumentException or a subclass, which is why ThrowsAny is
        // used.
        Assert.ThrowsAny<ArgumentException>(() => RedisKeys.AliasToTunnelId(" ", "40001"));
        Assert.ThrowsAny<ArgumentException>(() => RedisKeys.AliasToTunnelId("tcp", ""));
        Assert.ThrowsAny<ArgumentException>(() => RedisKeys.SessionsByOwner(" "));
        Assert.ThrowsAny<ArgumentException>(() => RedisKeys.SessionsByThumbprint(null!));
        Assert.ThrowsAny<ArgumentException>(() => RedisKeys.TrafficCounter("", DateOnly.MinValue));
    }

    [Fact]
    public void SessionTtlByTierKeepsTheRoutingInvariants()
    {
        // Null and "Free" get four hours. Any other tier gets 24 hours, including lowercase
        // "free", so the tier match is case-sensitive.
        Assert.Equal(TimeSpan.FromHours(4), RedisTtl.GetSessionTtl(null));
        Assert.Equal(TimeSpan.FromHours(4), RedisTtl.GetSessionTtl("Free"));
        Assert.Equal(TimeSpan.FromHours(24), RedisTtl.GetSessionTtl("Pro"));
        Assert.Equal(TimeSpan.FromHours(24), RedisTtl.GetSessionTtl("free"));

        // The tunnel-to-session mapping must not outlive either session TTL, and ownership and
        // active-host keys share its TTL.
        Assert.True(RedisTtl.TunnelToSessionId <= RedisTtl.FreeSession);
        Assert.True(RedisTtl.TunnelToSessionId <= RedisTtl.PaidSession);
        Assert.Equal(RedisTtl.TunnelToSessionId, RedisTtl.SessionOwnership);
        Assert.Equal(RedisTtl.SessionOwnership, RedisTtl.ActiveHost);
    }

    [Fact]
    public void RoutingKeysSplitByProtocol()
    {
        // Session and tunnel keys put the lowercase protocol in the middle segment. License and
        // heartbeat keys take no protocol.
        Assert.Equal("session.http.created", RoutingKeysBuilder.BuildCreated(SessionProtocol.Http));
        Assert.Equal("session.tcp.created", RoutingKeysBuilder.BuildCreated(SessionProtocol.Tcp));
        Assert.Equal("session.http.closed", RoutingKeysBuilder.BuildClosed(SessionProtocol.Http));
        Assert.Equal("session.tcp.closed", RoutingKeysBuilder.BuildClosed(SessionProtocol.Tcp));
        Assert.Equal("tunnel.http.attached", RoutingKeysBuilder.BuildTunnelAttached(SessionProtocol.Http));
        Assert.Equal("tunnel.tcp.attached", RoutingKeysBuilder.BuildTunnelAttached(SessionProtocol.Tcp));
        Assert.Equal("tunnel.http.detached", RoutingKeysBuilder.BuildTunnelDetached(SessionProtocol.Http));
        Assert.Equal("tunnel.tcp.detached", RoutingKeysBuilder.BuildTunnelDetached(SessionProtocol.Tcp));
        Assert.Equal("license.revoked", RoutingKeysBuilder.BuildRevoked());
        Assert.Equal("proxyentry.heartbeat", RoutingKeysBuilder.BuildProxyEntryHeartbeat());
    }

    [Fact]
    public void ApiResponsesAndDiscoveryResults()
    {
        // Success sets Data and leaves Error null. Error leaves Data null. Both report API version
        // "v2".
        var success = ApiResponseV2Extensions.Success(42);
        Assert.Equal((true, 42, "v2"), (success.Success, success.Data, success.ApiVersion));
        Assert.Null(success.Error);

        var error = ApiResponseV2Extensions.Error<string>(ErrorCode.InvalidToken, "bad token", "expired");
        Assert.Equal((false, null, "v2"), (error.Success, error.Data, error.ApiVersion));
        Assert.Equal((ErrorCode.InvalidToken, "bad token", "expired"), (error.Error!.Code, error.Error.Message, error.Error.Details));

        var rejected = new List<RejectedLicense>
        {
            new() { LicenseKey = "****ABCDEF", Tier = "Free", Endpoint = "u1.tunnel.example", Reason = default, ReasonMessage = "expired" }
        };
        // Success reports no error code and keeps the same rejected list instance.
        var found = LicenseDiscoveryResult.Success([], rejected);
        Assert.Equal((DiscoveryErrorCode.None, null), (found.ErrorCode, found.ErrorMessage));
        Assert.Same(rejected, found.RejectedLicenses);
        // Failed and NoLicenses both return empty available lists. NoLicenses also returns an
        // empty rejected list.
        var failed = LicenseDiscoveryResult.Failed(rejected, DiscoveryErrorCode.AllExpired, "all expired");
        Assert.Equal((DiscoveryErrorCode.AllExpired, "all expired"), (failed.ErrorCode, failed.ErrorMessage));
        Assert.Empty(failed.AvailableLicenses);
        var none = LicenseDiscoveryResult.NoLicenses();
        Assert.Equal(DiscoveryErrorCode.NoLicenses, none.ErrorCode);
        Assert.Empty(none.AvailableLicenses);
        Assert.Empty(none.RejectedLicenses);
    }
}
