using System;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Admin;

/// <summary>
/// Body of POST /admin/licenses/{licenseId}/aliases/{aliasId}/set-primary.
/// Idempotent on already-primary.
/// </summary>
public sealed class SetAliasPrimaryRequest
{
    /// <summary>
    /// Concurrency guard against the co-admin TOCTOU.
    /// The server reads the alias's current parent and compares against
    /// this. If the alias was already promoted under a different license
    /// in a peer-admin race, returns 409 Conflict instead of silently
    /// no-oping against the wrong row.
    /// </summary>
    public Guid ExpectedLicenseId { get; init; }
}
