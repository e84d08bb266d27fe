using System.CodeDom.Compiler;
using System.Text.RegularExpressions;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Helper that translates a list of <see cref="TunnelAlias"/>
/// rows + the public-domain configuration into a primary URL plus an additional
/// URL list. The primary is chosen in this order:
/// <list type="number">
///   <item><description>Any alias flagged primary</description></item>
///   <item><description>CustomDomainApex             → <c>{domain}</c></description></item>
///   <item><description>CustomDomainSubdomain        → <c>{subdomain}.{domain}</c></description></item>
///   <item><description>CustomDomain (legacy)        → <c>{domain}</c></description></item>
///   <item><description>HumanSubdomain               → <c>{human}.{base}</c></description></item>
///   <item><description>UuidSubdomain                → <c>{uuid}.{base}</c></description></item>
/// </list>
/// <para>
/// <see cref="TunnelAlias.IsPrimary"/> = <c>true</c> on any alias
/// always wins (overrides its type's natural slot). The natural ordering
/// only kicks in when no alias has the flag set.
/// </para>
/// </summary>
public static partial class PublicAddressResolver
{
    /// <summary>
    /// Matches a trailing "-e" plus digits, in any case, for example "myapp-e3" or "MYAPP-E12".
    /// </summary>
    [GeneratedRegex("-e\\d+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ProxyEntrySuffixRegex();

    /// <summary>
    /// True when the value ends in a proxy-entry suffix; GUID-shaped values are never treated as
    /// suffixed.
    /// </summary>
    private static bool HasProxyEntrySuffix(string value)
    {
        // A GUID such as "...-1234567890e1" could end in "-e<digits>" by chance and must not be
        // altered.
        if (Guid.TryParse(value, out _))
        {
            return false;
        }

        return ProxyEntrySuffixRegex().IsMatch(value);
    }

    /// <summary>
    /// Removes a trailing "-e&lt;digits&gt;": "myapp-e3" becomes "myapp". GUID values are returned
    /// unchanged.
    /// </summary>
    private static string StripProxyEntrySuffix(string value)
    {
        if (Guid.TryParse(value, out _))
        {
            return value;
        }

        return ProxyEntrySuffixRegex().Replace(value, string.Empty);
    }

    /// <summary>
    /// Select the primary public URL for a license's tunnel. The chosen URL becomes
    /// <see cref="LicenseEndpointInfo.PrimaryAddress"/> on the wire.
    ///
    /// <para>Selection rules, in order:</para>
    /// <list type="number">
    ///   <item>Any alias with <see cref="TunnelAlias.IsPrimary"/> == <c>true</c>
    ///         wins.</item>
    ///   <item>Otherwise — natural-default-by-type order, skipping alias types
    ///         that have no rows for this tunnel:
    ///         CustomDomainApex → CustomDomainSubdomain → CustomDomain (legacy) →
    ///         HumanSubdomain → UuidSubdomain.</item>
    /// </list>
    /// <para>Returns <c>null</c> when the list is empty.</para>
    /// </summary>
    public static string? SelectPrimary(IEnumerable<TunnelAlias> aliases, string baseDomain)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        ArgumentException.ThrowIfNullOrWhiteSpace(baseDomain);
        return SelectPrimary(aliases, new Uri("https://" + baseDomain), preferredUuidSubdomain: null);
    }

    /// <summary>
    /// The Uri overload carries scheme and port; the default ports 443 and 80 add no suffix to
    /// subdomain URLs.
    /// </summary>
    public static string? SelectPrimary(IEnumerable<TunnelAlias> aliases, Uri publicDomainUri, string? preferredUuidSubdomain = null)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        ArgumentNullException.ThrowIfNull(publicDomainUri);
        (string scheme, string baseDomain, string portSuffix) = NormalizeUri(publicDomainUri);
        // Materialised once because the list is scanned several times; a lazy source would
        // otherwise run again on each scan.
        IList<TunnelAlias> list = aliases as IList<TunnelAlias> ?? aliases.ToList();

        // Only the first flagged alias is used, even if several are marked primary.
        TunnelAlias? explicitPrimary = list.FirstOrDefault(a => a.IsPrimary && !string.IsNullOrWhiteSpace(a.Value));
        if (explicitPrimary is not null)
        {
            string? explicitUrl = BuildPrimaryUrl(explicitPrimary, scheme, baseDomain, portSuffix);
            // If the flagged alias yields no URL, for example an unknown type, selection falls
            // through to the natural order.
            if (explicitUrl is not null) return explicitUrl;
        }

        // 2. Natural-default-by-type order.
        TunnelAlias? customApex = list.FirstOrDefault(a =>
            a.Type == TunnelAliasType.CustomDomainApex && !string.IsNullOrWhiteSpace(a.Value));
        // Custom-domain rows always get https with no port, whatever the configured public Uri
        // says.
        if (customApex is not null) return "https://" + customApex.Value;

        TunnelAlias? customSub = list.FirstOrDefault(a =>
            a.Type == TunnelAliasType.CustomDomainSubdomain && !string.IsNullOrWhiteSpace(a.Value));
        if (customSub is not null) return "https://" + customSub.Value;

        // Legacy CustomDomain rows.
        TunnelAlias? custom = list.FirstOrDefault(a =>
            a.Type == TunnelAliasType.CustomDomain && !string.IsNullOrWhiteSpace(a.Value));
        if (custom is not null) return "https://" + custom.Value;

        // With no human or UUID rows this returns null, which also covers an empty alias list.
        return PickSubdomain(list, TunnelAliasType.HumanSubdomain, scheme, baseDomain, portSuffix)
            ?? PickSubdomain(list, TunnelAliasType.UuidSubdomain, scheme, baseDomain, portSuffix, preferredUuidSubdomain);
    }

    /// <summary>
    /// Select the primary URL for a bootstrap handoff. Uses the same preference
    /// order as <see cref="SelectPrimary(IEnumerable{TunnelAlias}, Uri, string?)"/>.
    /// </summary>
    public static string? SelectBootstrapTarget(IEnumerable<TunnelAlias> aliases, Uri publicDomainUri)
    {
        // Non-TCP form; same order as SelectPrimary.
        return SelectBootstrapTarget(aliases, publicDomainUri, forTcp: false, preferredUuidSubdomain: null);
    }

    /// <summary>
    /// Repeats SelectPrimary's order, so a change to one selection order should be mirrored in the
    /// other.
    /// </summary>
    public static string? SelectBootstrapTarget(
        IEnumerable<TunnelAlias> aliases,
        Uri publicDomainUri,
        bool forTcp,
        string? preferredUuidSubdomain = null)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        ArgumentNullException.ThrowIfNull(publicDomainUri);
        (string scheme, string baseDomain, string portSuffix) = NormalizeUri(publicDomainUri);
        IList<TunnelAlias> list = aliases as IList<TunnelAlias> ?? aliases.ToList();

        // The TCP path ignores the explicit-primary flag and all custom domains, and returns null
        // without a UUID row.
        if (forTcp)
        {
            // Nested TCP hosts must use the UUID subdomain regardless of
            // whether the tunnel has a Custom Domain or HumanSubdomain, so
            // names stay shallow (e.g. tcp1.abc123-def4.tunnel.example
            // rather than a deeper name under a custom domain).
            return PickSubdomain(list, TunnelAliasType.UuidSubdomain, scheme, baseDomain, portSuffix, preferredUuidSubdomain);
        }

        TunnelAlias? explicitPrimary = list.FirstOrDefault(a => a.IsPrimary && !string.IsNullOrWhiteSpace(a.Value));
        if (explicitPrimary is not null)
        {
            string? explicitUrl = BuildPrimaryUrl(explicitPrimary, scheme, baseDomain, portSuffix);
            if (explicitUrl is not null) return explicitUrl;
        }

        TunnelAlias? customApex = list.FirstOrDefault(a =>
            a.Type == TunnelAliasType.CustomDomainApex && !string.IsNullOrWhiteSpace(a.Value));
        if (customApex is not null) return "https://" + customApex.Value;

        TunnelAlias? customSub = list.FirstOrDefault(a =>
            a.Type == TunnelAliasType.CustomDomainSubdomain && !string.IsNullOrWhiteSpace(a.Value));
        if (customSub is not null) return "https://" + customSub.Value;

        TunnelAlias? custom = list.FirstOrDefault(a =>
            a.Type == TunnelAliasType.CustomDomain && !string.IsNullOrWhiteSpace(a.Value));
        if (custom is not null) return "https://" + custom.Value;

        return PickSubdomain(list, TunnelAliasType.HumanSubdomain, scheme, baseDomain, portSuffix)
            ?? PickSubdomain(list, TunnelAliasType.UuidSubdomain, scheme, baseDomain, portSuffix, preferredUuidSubdomain);
    }

    /// <summary>
    /// Select the additional public URLs in alias order. Only UUID, human and
    /// legacy custom-domain rows are emitted. <paramref name="primary"/> is excluded
    /// from the returned list (the handoff endpoint surfaces it via
    /// <see cref="LicenseEndpointInfo.PrimaryAddress"/>).
    /// </summary>
    public static IReadOnlyList<string> SelectAdditional(
        IEnumerable<TunnelAlias> aliases,
        string baseDomain,
        string? primary)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        ArgumentException.ThrowIfNullOrWhiteSpace(baseDomain);
        return SelectAdditional(aliases, new Uri("https://" + baseDomain), primary);
    }

    /// <summary>
    /// Output keeps alias order, and Apex and Subdomain custom rows are never emitted here.
    /// </summary>
    public static IReadOnlyList<string> SelectAdditional(
        IEnumerable<TunnelAlias> aliases,
        Uri publicDomainUri,
        string? primary)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        ArgumentNullException.ThrowIfNull(publicDomainUri);
        (string scheme, string baseDomain, string portSuffix) = NormalizeUri(publicDomainUri);
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        List<string> output = [];

        // Seeding the set with the primary keeps it out of the result. The match is
        // case-insensitive but needs the exact same URL text.
        if (!string.IsNullOrEmpty(primary))
        {
            seen.Add(primary);
        }

        foreach (TunnelAlias alias in aliases)
        {
            // Subdomain rows may carry a -eN suffix; BuildHttpUrl strips it so
            // only the public alias URL is emitted.
            string? url = BuildHttpUrl(alias, scheme, baseDomain, portSuffix);
            if (url is null) continue;
            // Aliases that produce the same URL, such as "app" and "app-e2", are emitted only
            // once.
            if (!seen.Add(url)) continue;
            output.Add(url);
        }

        return output;
    }

    /// <summary>
    /// Return all public host names this tunnel is reachable on
    /// (primary first, then SelectAdditional). Distinct case-insensitively;
    /// entries that don't parse as absolute URIs are skipped.
    /// </summary>
    public static IReadOnlyList<string> AllPublicHosts(
        IEnumerable<TunnelAlias> aliases,
        Uri publicDomainUri)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        ArgumentNullException.ThrowIfNull(publicDomainUri);

        // Materialised once because it is passed to both SelectPrimary and SelectAdditional.
        IList<TunnelAlias> list = aliases as IList<TunnelAlias> ?? aliases.ToList();
        string? primary = SelectPrimary(list, publicDomainUri, preferredUuidSubdomain: null);
        List<string> urls = [];
        if (primary is not null) urls.Add(primary);
        urls.AddRange(SelectAdditional(list, publicDomainUri, primary));

        List<string> hosts = [];
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (string u in urls)
        {
            // Only the Uri host is kept, so two URLs that differ only by port collapse into one
            // host entry.
            if (Uri.TryCreate(u, UriKind.Absolute, out Uri? parsed)
                && seen.Add(parsed.Host))
            {
                hosts.Add(parsed.Host);
            }
        }
        return hosts;
    }

    /// <summary>
    /// Match a client-supplied host (e.g. from HandshakePayload.RequestedPrimaryHost)
    /// against the candidate URL set. Returns the matching URL, or
    /// null if the host doesn't match any registered alias (this is how the
    /// server enforces "client may only pick from its license's alias list").
    /// </summary>
    public static string? ResolvePrimaryByHost(
        IEnumerable<TunnelAlias> aliases,
        Uri publicDomainUri,
        string? requestedHost)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        ArgumentNullException.ThrowIfNull(publicDomainUri);
        // A null or blank host never matches anything.
        if (string.IsNullOrWhiteSpace(requestedHost)) return null;

        IList<TunnelAlias> list = aliases as IList<TunnelAlias> ?? aliases.ToList();

        string? primary = SelectPrimary(list, publicDomainUri, preferredUuidSubdomain: null);
        List<string> urls = [];
        if (primary is not null) urls.Add(primary);
        urls.AddRange(SelectAdditional(list, publicDomainUri, primary));

        // Trims whitespace and one or more trailing dots, so "App.Example." matches the host
        // "app.example". The port is not compared.
        string norm = requestedHost.Trim().TrimEnd('.');
        return urls.FirstOrDefault(u =>
            Uri.TryCreate(u, UriKind.Absolute, out Uri? parsed)
            && string.Equals(parsed.Host, norm, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Break the configured public Uri into (scheme, baseDomain, portSuffix). portSuffix
    /// is empty when the scheme implicit default matches the supplied port (i.e. the
    /// default :443 on https, :80 on http).
    /// </summary>
    private static (string scheme, string baseDomain, string portSuffix) NormalizeUri(Uri u)
    {
        // Uri.Scheme is lowercased by Uri; other schemes, such as "wss", never get a port suffix.
        string scheme = string.IsNullOrEmpty(u.Scheme) ? "https" : u.Scheme;
        string baseDomain = u.Host;
        int port = u.Port;
        // For example https on 8443 gives ":8443", and https on 443 gives "".
        string portSuffix = ((scheme == "http" && port != 80) || (scheme == "https" && port != 443))
            ? $":{port}"
            : string.Empty;
        return (scheme, baseDomain, portSuffix);
    }

    /// <summary>
    /// Returns the URL for the first usable row of one subdomain type, or null when that type has
    /// no rows.
    /// </summary>
    private static string? PickSubdomain(
        IList<TunnelAlias> aliases,
        TunnelAliasType type,
        string scheme,
        string baseDomain,
        string portSuffix,
        string? preferredStripped = null)
    {
        List<TunnelAlias> rows = aliases.Where(a => a.Type == type && !string.IsNullOrWhiteSpace(a.Value)).ToList();
        if (rows.Count == 0) return null;
        // The preferred value must already be stripped; it is matched against stripped row values,
        // ignoring case.
        if (preferredStripped is not null)
        {
            TunnelAlias? preferred = rows.FirstOrDefault(a =>
                StripProxyEntrySuffix(a.Value).Equals(preferredStripped, StringComparison.OrdinalIgnoreCase));
            if (preferred is not null)
            {
                // The URL uses the caller's spelling of preferredStripped, not the row's casing.
                return $"{scheme}://{preferredStripped}.{baseDomain}{portSuffix}";
            }
        }

        // Rows whose values don't carry a -eN suffix sort first.
        string raw = rows.OrderBy(a => HasProxyEntrySuffix(a.Value) ? 1 : 0).First().Value;
        // Strip any trailing -e<int> defensively in case the alias was minted by an older
        // path that included the proxy-entry suffix in the public alias value.
        string stripped = StripProxyEntrySuffix(raw);
        if (string.IsNullOrEmpty(stripped)) return null;
        // HumanSubdomain rows can carry multiple dot-separated labels (e.g.
        // "second-test.server-test1"), so `{label}.{baseDomain}` produces
        // "second-test.server-test1.tunnel.example.net".
        return $"{scheme}://{stripped}.{baseDomain}{portSuffix}";
    }

    /// <summary>
    /// Build the canonical primary URL for any single alias value (including
    /// custom domains). Used by the unified SelectPrimary preference path.
    /// Returns null when the row is a subdomain shape whose value is empty.
    /// </summary>
    private static string? BuildPrimaryUrl(
        TunnelAlias alias,
        string scheme,
        string baseDomain,
        string portSuffix)
    {
        // The types here must stay in step with BuildHttpUrl and with the natural order in
        // SelectPrimary.
        switch (alias.Type)
        {
            case TunnelAliasType.CustomDomain:
            case TunnelAliasType.CustomDomainApex:
            case TunnelAliasType.CustomDomainSubdomain:
                // Custom domains are emitted as https with no port, unlike subdomains.
                return string.IsNullOrWhiteSpace(alias.Value) ? null : "https://" + alias.Value;
            case TunnelAliasType.UuidSubdomain:
            case TunnelAliasType.HumanSubdomain:
                string value = StripProxyEntrySuffix(alias.Value);
                if (string.IsNullOrEmpty(value)) return null;
                return $"{scheme}://{value}.{baseDomain}{portSuffix}";
            default:
                return null;
        }
    }

    /// <summary>
    /// Build the additional-URL form for a single alias row. Returns null for
    /// row types that are not emitted as additional URLs; only UUID, human and
    /// legacy CustomDomain rows produce a URL.
    /// </summary>
    private static string? BuildHttpUrl(
        TunnelAlias alias,
        string scheme,
        string baseDomain,
        string portSuffix)
    {
        // Unlike BuildPrimaryUrl, Apex and Subdomain custom rows return null, so they never appear
        // as additional URLs.
        switch (alias.Type)
        {
            case TunnelAliasType.CustomDomain:
                if (string.IsNullOrWhiteSpace(alias.Value)) return null;
                return "https://" + alias.Value;
            case TunnelAliasType.UuidSubdomain:
            case TunnelAliasType.HumanSubdomain:
                string value = StripProxyEntrySuffix(alias.Value);
                if (string.IsNullOrEmpty(value)) return null;
                return $"{scheme}://{value}.{baseDomain}{portSuffix}";
            default:
                return null;
        }
    }
}
