/*
 * Tests PublicAddressResolver, the JSON wire names and fallbacks of LicenseEndpointInfo and
 * HandshakePayload, LicensePublicAddress.FromHost, the SSH key hash check, the TunnelAlias
 * factories and TunnelMetadata. The resolver tests build alias rows with the Alias helper. They
 * then compare results with URLs formed from the base scheme, the alias value placed before the
 * base host, and the base port. Some resolver calls take the base as a Uri and others as a bare
 * host string; both forms are expected to give https URLs.
 */
using System.Text.Json;
using Brarotec.TunnelServer.Infrastructure.Contracts;

namespace Brarotec.Tests;

public class AddressTests
{
    /// <summary>
    /// The base uses https with its default port, so the expected URLs here carry no port.
    /// </summary>
    private static readonly Uri Base = new("https://tunnel.example");

    /// <summary>
    /// Builds rows directly rather than through the factories, so any combination of type, value
    /// and flag can be tested, including a TcpPort row whose value is not a number.
    /// </summary>
    private static TunnelAlias Alias(TunnelAliasType type, string value, bool primary = false) =>
        new() { Type = type, Value = value, IsPrimary = primary };

    [Fact]
    public void PrimaryFollowsTheFlagThenTheTypeOrder()
    {
        // The list is ordered so that its last row is always the current winner; removing it each
        // round exposes the next type in rank.
        var aliases = new List<TunnelAlias>
        {
            Alias(TunnelAliasType.UuidSubdomain, "u1"), Alias(TunnelAliasType.HumanSubdomain, "app"),
            Alias(TunnelAliasType.CustomDomain, "legacy.example"), Alias(TunnelAliasType.CustomDomainSubdomain, "www.own.example"),
            Alias(TunnelAliasType.CustomDomainApex, "own.example")
        };
        // Winners in rank order: CustomDomainApex, CustomDomainSubdomain, CustomDomain,
        // HumanSubdomain, UuidSubdomain.
        var expected = new[]
        {
            "https://own.example", "https://www.own.example", "https://legacy.example", "https://app.tunnel.example", "https://u1.tunnel.example"
        };

        foreach (var url in expected)
        {
            Assert.Equal(url, PublicAddressResolver.SelectPrimary(aliases, Base));
            // When forTcp is not set, the bootstrap target matches the primary URL.
            Assert.Equal(url, PublicAddressResolver.SelectBootstrapTarget(aliases, Base));
            aliases.RemoveAt(aliases.Count - 1);
        }
        // With no rows left there is no primary, and the string-base overload returns null.
        Assert.Null(PublicAddressResolver.SelectPrimary(aliases, "tunnel.example"));

        // An explicit primary flag outranks the type order, even the apex domain. The flagged
        // value "u1-e4" loses its suffix and becomes u1.
        var flagged = new[] { Alias(TunnelAliasType.CustomDomainApex, "own.example"), Alias(TunnelAliasType.UuidSubdomain, "u1-e4", primary: true) };
        Assert.Equal("https://u1.tunnel.example", PublicAddressResolver.SelectPrimary(flagged, Base));
    }

    [Fact]
    public void SuffixIsStrippedExceptFromGuidsAndUnsuffixedRowsComeFirst()
    {
        // The "-E12" suffix is removed whatever its case. The result is lowercased before
        // comparison because the case of the value may be kept.
        Assert.Equal("https://myapp.tunnel.example",
            PublicAddressResolver.SelectPrimary([Alias(TunnelAliasType.HumanSubdomain, "MyApp-E12")], "tunnel.example")?.ToLowerInvariant());
        // Between rows of the same type, the one without a suffix wins: "site" beats "web-e1" even
        // though it is listed second.
        Assert.Equal("https://site.tunnel.example", PublicAddressResolver.SelectPrimary(
            [Alias(TunnelAliasType.HumanSubdomain, "web-e1"), Alias(TunnelAliasType.HumanSubdomain, "site")], Base));
        // An empty human value is skipped, and the next human row still outranks the UUID row.
        Assert.Equal("https://app.tunnel.example", PublicAddressResolver.SelectPrimary(
            [Alias(TunnelAliasType.HumanSubdomain, ""), Alias(TunnelAliasType.HumanSubdomain, "app"), Alias(TunnelAliasType.UuidSubdomain, "u1")], Base));
        // The value is a GUID whose last group looks like a -e suffix, yet UUID values keep their
        // full text.
        const string guid = "3f2504e0-4f89-11d3-9a0c-e12345678901";
        Assert.Equal($"https://{guid}.tunnel.example", PublicAddressResolver.SelectPrimary([Alias(TunnelAliasType.UuidSubdomain, guid)], Base));
    }

    [Theory]
    [InlineData("https://tunnel.example:8443", "https://u1.tunnel.example:8443")]
    [InlineData("http://tunnel.example:8080", "http://u1.tunnel.example:8080")]
    [InlineData("http://tunnel.example:80", "http://u1.tunnel.example")]
    [InlineData("https://tunnel.example:443", "https://u1.tunnel.example")]
    public void PortSuffixIsLeftOffTheDefaultPorts(string baseUri, string expected)
    {
        // One subdomain row and one custom-domain row show which URLs take the base port.
        var aliases = new[] { Alias(TunnelAliasType.UuidSubdomain, "u1"), Alias(TunnelAliasType.CustomDomain, "own.example") };

        // The port of the base is copied onto subdomain URLs, except when it is the default for
        // the scheme. The custom domain always becomes a plain https URL. A null primary excludes
        // nothing.
        Assert.Equal([expected, "https://own.example"], PublicAddressResolver.SelectAdditional(aliases, new Uri(baseUri), null));
    }

    [Fact]
    public void TcpBootstrapTargetComesFromTheUuidRowOnly()
    {
        // The apex row is flagged primary, and a human row sits before the only UUID row.
        var withUuid = new[]
        {
            Alias(TunnelAliasType.CustomDomainApex, "own.example", primary: true), Alias(TunnelAliasType.HumanSubdomain, "app"),
            Alias(TunnelAliasType.UuidSubdomain, "u1")
        };

        // For TCP only the UUID row counts, so the flagged apex and the human row are passed over.
        Assert.Equal("https://u1.tunnel.example", PublicAddressResolver.SelectBootstrapTarget(withUuid, Base, forTcp: true));
        // Without a UUID row, no TCP bootstrap target exists.
        Assert.Null(PublicAddressResolver.SelectBootstrapTarget(withUuid[..2], Base, forTcp: true));
        // The fourth argument names a wanted UUID value. "U2" matches "u2-e3" once the suffix is
        // removed and case is ignored, and the URL uses the argument's text "U2".
        Assert.Equal("https://U2.tunnel.example", PublicAddressResolver.SelectBootstrapTarget(
            [Alias(TunnelAliasType.UuidSubdomain, "u1"), Alias(TunnelAliasType.UuidSubdomain, "u2-e3")], Base, true, "U2"));
    }

    [Fact]
    public void AdditionalHostsAndResolveByHost()
    {
        // Includes "app" and "app-e2", which collapse to the same host, plus a TCP port row with
        // no web address.
        var aliases = new[]
        {
            Alias(TunnelAliasType.UuidSubdomain, "u1"), Alias(TunnelAliasType.HumanSubdomain, "app"), Alias(TunnelAliasType.HumanSubdomain, "app-e2"),
            Alias(TunnelAliasType.CustomDomain, "legacy.example"), Alias(TunnelAliasType.CustomDomainApex, "own.example"),
            Alias(TunnelAliasType.CustomDomainSubdomain, "www.own.example"), Alias(TunnelAliasType.TcpPort, "40001")
        };

        Assert.Equal(
            ["https://u1.tunnel.example", "https://app.tunnel.example", "https://legacy.example"],
            PublicAddressResolver.SelectAdditional(aliases, Base, "https://own.example"));
        // The primary is matched regardless of the case of its scheme and host, so the u1 row is
        // dropped here.
        Assert.Equal(
            ["https://app.tunnel.example", "https://legacy.example"],
            PublicAddressResolver.SelectAdditional(aliases, "tunnel.example", "HTTPS://U1.tunnel.example"));
        Assert.Equal(
            ["own.example", "u1.tunnel.example", "app.tunnel.example", "legacy.example"],
            PublicAddressResolver.AllPublicHosts(aliases, Base));

        // The host is trimmed, compared without case, and a trailing dot is ignored before
        // matching.
        Assert.Equal("https://app.tunnel.example", PublicAddressResolver.ResolvePrimaryByHost(aliases, Base, " APP.Tunnel.Example. "));
        Assert.Equal("https://own.example", PublicAddressResolver.ResolvePrimaryByHost(aliases, Base, "own.example"));
        Assert.Null(PublicAddressResolver.ResolvePrimaryByHost(aliases, Base, "www.own.example"));
        Assert.Null(PublicAddressResolver.ResolvePrimaryByHost(aliases, Base, "other.example"));
        Assert.Null(PublicAddressResolver.ResolvePrimaryByHost(aliases, Base, " "));
    }

    [Fact]
    public void LicenseEndpointAndHandshakeTravelUnderTheirWireNames()
    {
        // The wire names differ from the property names. LicenseSecret travels as "LicenseId" and
        // the Guid LicenseId travels as "InternalId".
        var id = Guid.NewGuid();
        var info = new LicenseEndpointInfo
        {
            LicenseSecret = "SECRET-KEY", LicenseId = id, Plan = "Pro", IsPaid = true, TunnelStatus = default, IsDefault = true,
            PrimaryAddress = LicensePublicAddress.FromHost("u1.tunnel.example")
        };

        using var doc = JsonDocument.Parse(JsonSerializer.Serialize(info, JsonOptions.Default));
        Assert.Equal("SECRET-KEY", doc.RootElement.GetProperty("LicenseId").GetString());
        Assert.Equal(id, doc.RootElement.GetProperty("InternalId").GetGuid());

        // The $$ raw string keeps single braces as literal JSON, while {{id}} is interpolated. The
        // old "Endpoint" field and the unknown "Future" field must not break reading.
        var json = $$"""{"LicenseId":"S2","InternalId":"{{id}}","Plan":"Free","IsPaid":false,"TunnelStatus":0,"IsDefault":false,"Endpoint":"old.example","Future":[1]}""";
        var read = JsonSerializer.Deserialize<LicenseEndpointInfo>(json, JsonOptions.Default)!;
        Assert.Equal(("S2", id), (read.LicenseSecret, read.LicenseId));

        var handshake = new HandshakePayload { HardwareThumbprint = "hw", Protocol = SessionProtocol.Tcp, SelectedLicenseSecret = "KEY-1" };
        var handshakeJson = JsonSerializer.Serialize(handshake, JsonOptions.Default);
        // HandshakePayload uses the same renaming: SelectedLicenseSecret is written as
        // "SelectedLicenseId" and read back from it.
        Assert.Contains("\"SelectedLicenseId\":\"KEY-1\"", handshakeJson);
        Assert.Equal("KEY-1", JsonSerializer.Deserialize<HandshakePayload>(handshakeJson, JsonOptions.Default)!.SelectedLicenseSecret);
    }

    [Fact]
    public void EffectiveAddressesFallBack()
    {
        // Builds each info object by serialising an anonymous object and reading it back, so
        // Endpoint, PrimaryAddress and Addresses arrive as they would over the wire.
        LicenseEndpointInfo Info(string? endpoint, LicensePublicAddress? primary = null, IReadOnlyList<LicensePublicAddress>? addresses = null) =>
            JsonSerializer.Deserialize<LicenseEndpointInfo>(JsonSerializer.Serialize(new
            {
                LicenseId = "S", InternalId = Guid.NewGuid(), Plan = "Free", IsPaid = false, TunnelStatus = 0, IsDefault = true,
                Endpoint = endpoint, PrimaryAddress = primary, Addresses = addresses
            }), JsonOptions.Default)!;

        // Without PrimaryAddress, the effective primary is built from Endpoint: an https URL, type
        // "Legacy", and flagged primary.
        var legacy = Info("old.example").EffectivePrimaryAddress;
        Assert.Equal(("https://old.example", "old.example", "Legacy", true), (legacy.Url, legacy.Host, legacy.Type, legacy.IsPrimary));
        // A null or blank Endpoint still yields an address, with the host "unknown".
        Assert.Equal("unknown", Info(null).EffectivePrimaryAddress.Host);
        Assert.Equal("unknown", Info("  ").EffectivePrimaryAddress.Host);
        // Without an Addresses list, the effective list holds just the fallback primary.
        Assert.Equal("old.example", Assert.Single(Info("old.example").EffectiveAddresses).Host);

        var primary = LicensePublicAddress.FromHost("u1.tunnel.example");
        var other = LicensePublicAddress.FromHost("app.tunnel.example", "Human", isPrimary: false);
        // An explicit PrimaryAddress wins over Endpoint.
        Assert.Equal("u1.tunnel.example", Info("old.example", primary).EffectivePrimaryAddress.Host);
        // An explicit Addresses list is returned in its own order.
        Assert.Equal(["u1.tunnel.example", "app.tunnel.example"], Info(null, primary, [primary, other]).EffectiveAddresses.Select(a => a.Host));
    }

    [Fact]
    public void FromHostAndKeyHash()
    {
        // The scheme argument replaces the default. A host that already carries a scheme keeps it
        // in Url, and Host holds the name without it.
        var plain = LicensePublicAddress.FromHost("a.example", scheme: "http");
        Assert.Equal(("http://a.example", "a.example"), (plain.Url, plain.Host));
        var withScheme = LicensePublicAddress.FromHost("wss://b.example");
        Assert.Equal(("wss://b.example", "b.example"), (withScheme.Url, withScheme.Host));
        Assert.ThrowsAny<ArgumentException>(() => LicensePublicAddress.FromHost(" "));

        // A valid key hash is exactly 64 lower-case hex characters. Upper case, 63 characters and
        // null all fail.
        Assert.True(PrivateSshCapabilities.IsValidKeyHash(new string('0', 32) + new string('f', 32)));
        Assert.False(PrivateSshCapabilities.IsValidKeyHash(new string('F', 64)));
        Assert.False(PrivateSshCapabilities.IsValidKeyHash(new string('a', 63)));
        Assert.False(PrivateSshCapabilities.IsValidKeyHash(null));
    }

    [Fact]
    public void TunnelAliasFactoriesPortsAndDisplay()
    {
        Assert.Equal(TunnelAliasType.UuidSubdomain, TunnelAlias.FromSubdomain("u1", isUuid: true).Type);
        Assert.Equal(TunnelAliasType.HumanSubdomain, TunnelAlias.FromSubdomain("app", isUuid: false, isPrimary: true).Type);
        Assert.ThrowsAny<ArgumentException>(() => TunnelAlias.FromSubdomain(" ", true));
        Assert.ThrowsAny<ArgumentException>(() => TunnelAlias.FromCustomDomain(""));
        // The factory accepts TCP ports only from 1024 to 65535, inclusive at both ends.
        Assert.Throws<ArgumentOutOfRangeException>(() => TunnelAlias.FromTcpPort(1023));
        Assert.Throws<ArgumentOutOfRangeException>(() => TunnelAlias.FromTcpPort(65536));

        Assert.True(TunnelAlias.FromTcpPort(1024).TryGetPort(out var low));
        Assert.True(TunnelAlias.FromTcpPort(65535).TryGetPort(out var high));
        Assert.Equal((1024, 65535), (low, high));
        // TryGetPort succeeds only on TcpPort rows. A numeric custom domain fails and sets the out
        // value to 0, and a non-numeric TcpPort value fails as well.
        Assert.False(TunnelAlias.FromCustomDomain("12345").TryGetPort(out var none));
        Assert.Equal(0, none);
        Assert.False(Alias(TunnelAliasType.TcpPort, "port").TryGetPort(out _));

        Assert.Equal("u1.relay.example", TunnelAlias.FromSubdomain("u1", true).ToDisplayString());
        Assert.Equal("app.relay.example", TunnelAlias.FromSubdomain("app", false).ToDisplayString());
        Assert.Equal("own.example", TunnelAlias.FromCustomDomain("own.example").ToDisplayString());
        Assert.Equal("tcp://:40001", TunnelAlias.FromTcpPort(40001).ToDisplayString());
        Assert.Equal("own.example", Alias(TunnelAliasType.CustomDomainApex, "own.example").ToDisplayString());
    }

    [Fact]
    public void TunnelMetadataPicksAliasesAndReportsState()
    {
        var id = Guid.NewGuid();
        // TunnelId is fixed so the display strings can be compared, and only aliases, expiry and
        // TCP host and port vary.
        TunnelMetadata Metadata(IReadOnlyList<TunnelAlias> aliases, DateTimeOffset? expires = null, string? host = null, int? port = null) => new()
        {
            TunnelId = id, SessionId = Guid.NewGuid(), LicenseId = Guid.NewGuid(), Protocol = SessionProtocol.Tcp, Aliases = aliases,
            CreatedAt = DateTimeOffset.UtcNow, ConnectedAt = DateTimeOffset.UtcNow, ExpiresAt = expires, TcpHost = host, TcpPort = port
        };
        var tcp = TunnelAlias.FromTcpPort(40001);
        var custom = TunnelAlias.FromCustomDomain("own.example", isPrimary: true);
        var human = TunnelAlias.FromSubdomain("app", false);
        var meta = Metadata([tcp, custom, human, TunnelAlias.FromSubdomain("u1", true)], host: "edge.example", port: 40001);

        // The primary HTTP alias is the human subdomain, even though the custom domain is flagged
        // primary and listed earlier.
        Assert.Same(human, meta.GetPrimaryHttpAlias());
        Assert.Same(tcp, meta.GetTcpPortAlias());
        // The HTTP aliases keep list order and leave out only the TCP row.
        Assert.Equal([custom, human, meta.Aliases[3]], meta.GetHttpAliases());
        Assert.Equal("edge.example:40001", meta.TcpEndpoint);
        // TcpEndpoint is "host:port" and is null when the port is missing.
        Assert.Null(Metadata([], host: "edge.example").TcpEndpoint);
        // The display shows the primary HTTP alias, otherwise the TCP alias, otherwise "(no
        // aliases)".
        Assert.Equal($"Tunnel {id}: app.relay.example", meta.ToDisplayString());
        Assert.Equal($"Tunnel {id}: tcp://:40001", Metadata([tcp]).ToDisplayString());
        Assert.Equal($"Tunnel {id} (no aliases)", Metadata([]).ToDisplayString());
        // A list holding only a custom domain has no primary HTTP alias.
        Assert.Null(Metadata([custom]).GetPrimaryHttpAlias());

        // A tunnel is active with no expiry or a future one, and inactive once its expiry has
        // passed.
        Assert.True(meta.IsActive);
        Assert.True(Metadata([], DateTimeOffset.UtcNow.AddMinutes(1)).IsActive);
        Assert.False(Metadata([], DateTimeOffset.UtcNow.AddMinutes(-1)).IsActive);
    }
}
