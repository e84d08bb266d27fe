namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Typed wire shape for the XTunnel CLIENT version-support / deprecation signal.
///
/// <para>
/// These types only carry the info the CLI / tray prints so the operator can
/// upgrade at a time of their choosing.
/// </para>
/// </summary>
public sealed record ClientVersionStatus
{
    /// <summary>
    /// Where on the support ladder the reporting version sits.
    /// </summary>
    public required ClientVersionTier Tier { get; init; }

    /// <summary>The newest version the operator has configured.</summary>
    public required string LatestVersion { get; init; }

    /// <summary>
    /// ISO-8601 date the reporting version is scheduled to be deprecated
    /// from, or <c>null</c>.
    /// </summary>
    public string? DeprecationDate { get; init; }

    /// <summary>
    /// Human-readable message describing the version status.
    /// </summary>
    public required string Message { get; init; }

    /// <summary>
    /// Optional link where a newer client can be obtained; <c>null</c> when none is known.
    /// </summary>
    public string? UpgradeUrl { get; init; }
}
