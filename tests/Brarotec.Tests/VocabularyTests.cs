/*
 * Pins the shared contract vocabularies that the tunnel server relies on, so that a change to any
 * mapping shows up here as a failing case. Protocol names must parse to one declared member and
 * nothing else. Stream error codes map to a retry strategy, and quarantine reasons map to a
 * duration and a severity. The remaining cases cover the masked license key, the presence poll
 * interval clamp and the private-access key formats. The CompilerServices import is only here for
 * the SwitchExpressionException that an undeclared error code raises.
 */
using System.Runtime.CompilerServices;
using Brarotec.TunnelServer.Infrastructure.Contracts;
using Brarotec.TunnelServer.Infrastructure.Contracts.Access;
using Brarotec.TunnelServer.Infrastructure.Contracts.AntiAbuse;
using Brarotec.TunnelServer.Infrastructure.Contracts.V2;

namespace Brarotec.Tests;

public class VocabularyTests
{
    /// <summary>
    /// Input is trimmed and matched without regard to case. Numeric strings and comma lists are
    /// rejected even though a plain enum parse would accept them.
    /// </summary>
    [Theory]
    [InlineData("Http", "Http")]
    [InlineData(" tcp ", "Tcp")]
    [InlineData("HTTP", "Http")]
    [InlineData(null, null)]
    [InlineData("  ", null)]
    [InlineData("1", null)]
    [InlineData("-2", null)]
    [InlineData("+1", null)]
    [InlineData("ftp", null)]
    [InlineData("Http, Tcp", null)]
    public void TryCanonicalizeNamesOnlyDeclaredProtocols(string? value, string? canonical)
    {
        Assert.Equal(canonical is not null, SessionProtocolVocabulary.TryCanonicalize(value, out var result));
        // On failure the out value is the empty string, never null.
        Assert.Equal(canonical ?? string.Empty, result);
    }

    [Theory]
    [InlineData("Http", true)]
    [InlineData("Tcp", true)]
    [InlineData("http", false)]
    [InlineData(" Tcp", false)]
    [InlineData(null, false)]
    public void IsCanonicalIsExact(string? value, bool canonical)
    {
        // Unlike TryCanonicalize, this does no trimming or case folding, so only the exact
        // declared spelling passes.
        Assert.Equal(canonical, SessionProtocolVocabulary.IsCanonical(value));
    }

    /// <summary>
    /// "Keeping" means the client retries with its current tunnel id, and "Clearing" means it drops
    /// that id before retrying.
    /// </summary>
    [Theory]
    [InlineData(StreamErrorCode.NoError, StreamErrorHandling.None)]
    [InlineData(StreamErrorCode.ProtocolError, StreamErrorHandling.Terminal)]
    [InlineData(StreamErrorCode.LicenseBoundToOtherDevice, StreamErrorHandling.Terminal)]
    [InlineData(StreamErrorCode.BackendUnreachable, StreamErrorHandling.RetryKeepingTunnelId)]
    [InlineData(StreamErrorCode.TunnelHeld, StreamErrorHandling.RetryKeepingTunnelId)]
    [InlineData(StreamErrorCode.TunnelSessionStale, StreamErrorHandling.RetryClearingTunnelId)]
    [InlineData(StreamErrorCode.SessionNotFound, StreamErrorHandling.RetryClearingTunnelId)]
    public void IntendedHandlingClassifiesCodes(StreamErrorCode code, StreamErrorHandling handling)
    {
        Assert.Equal(handling, StreamErrorCodePolicy.IntendedHandling(code));
    }

    [Fact]
    public void IntendedHandlingCoversEveryCodeAndThrowsOnUndefined()
    {
        foreach (var code in Enum.GetValues<StreamErrorCode>())
        {
            // Every declared code must land on a declared handling, so adding a code without
            // classifying it fails here.
            Assert.True(Enum.IsDefined(StreamErrorCodePolicy.IntendedHandling(code)));
        }
        // The cast produces an undeclared code, which falls through the switch expression with no
        // matching arm.
        Assert.Throws<SwitchExpressionException>(() => StreamErrorCodePolicy.IntendedHandling((StreamErrorCode)0x17));
    }

    [Theory]
    [InlineData(QuarantineReason.LicenseExpired, 30, 1)]
    [InlineData(QuarantineReason.LicenseDeleted, 30, 1)]
    [InlineData(QuarantineReason.BehavioralAbuse, 90, 2)]
    [InlineData(QuarantineReason.AbuseComplaint, 180, 3)]
    [InlineData(QuarantineReason.ThreatIntelMatch, 180, 3)]
    [InlineData(QuarantineReason.MalwareConfirmed, 365, 4)]
    [InlineData(QuarantineReason.PermanentRetire, null, 5)]
    public void QuarantineDurationAndSeverity(QuarantineReason reason, int? days, int severity)
    {
        // Durations grow with severity, and PermanentRetire is the only reason with a null
        // duration.
        Assert.Equal(days is null ? null : TimeSpan.FromDays(days.Value), QuarantineDurations.GetDuration(reason));
        Assert.Equal(severity, QuarantineDurations.GetSeverity(reason));
    }

    [Fact]
    public void QuarantineNoneAndUndefinedReasons()
    {
        // None has severity 0 but no duration, while undeclared reasons are rejected by both
        // lookups.
        Assert.Throws<ArgumentException>(() => QuarantineDurations.GetDuration(QuarantineReason.None));
        Assert.Equal(0, QuarantineDurations.GetSeverity(QuarantineReason.None));
        Assert.Throws<ArgumentOutOfRangeException>(() => QuarantineDurations.GetDuration((QuarantineReason)99));
        Assert.Throws<ArgumentOutOfRangeException>(() => QuarantineDurations.GetSeverity((QuarantineReason)99));
    }

    [Fact]
    public void MaskedLicenseKeyShowsTheTailAndComparesTheFullKey()
    {
        // This assignment relies on an implicit conversion from string.
        MaskedLicenseKey key = "LIC-0000-ABCDEF";

        // Only the last six characters are shown, after four asterisks, whatever the key's length.
        Assert.Equal("****ABCDEF", key.ToString());
        Assert.Equal("****ABCDEF", new MaskedLicenseKey("ABCDEF").ToString());
        Assert.True(key == new MaskedLicenseKey("LIC-0000-ABCDEF"));
        Assert.Equal(key.GetHashCode(), new MaskedLicenseKey("LIC-0000-ABCDEF").GetHashCode());
        Assert.True(key != new MaskedLicenseKey("LIC-1111-ABCDEF"));
        // Equality compares the whole key and is case-sensitive, so the two keys differ even
        // though their masked forms share a tail.
        Assert.False(key.Equals(new MaskedLicenseKey("lic-0000-abcdef")));
        Assert.False(key == null);
        Assert.True((MaskedLicenseKey?)null == null);
        // Keys shorter than six characters are rejected, and so are keys that are only whitespace.
        Assert.Throws<ArgumentException>(() => new MaskedLicenseKey("ABCDE"));
        Assert.Throws<ArgumentException>(() => new MaskedLicenseKey("   "));
    }

    [Theory]
    [InlineData(2, 30, 5)]
    [InlineData(600, 30, 300)]
    [InlineData(60, 30, 60)]
    [InlineData(null, 30, 30)]
    [InlineData(0, 30, 30)]
    [InlineData(-5, 45, 45)]
    public void PresencePollIntervalIsClampedOrKept(int? requested, int current, int expected)
    {
        Assert.Equal(expected, SessionNegotiationResponseV2.ResolvePresencePollIntervalSeconds(requested, current));
    }

    [Fact]
    public void PrivateAccessKeysUseTheHyphenatedId()
    {
        var id = Guid.Parse("0B1E2D3C-4F5A-6B7C-8D9E-0F1A2B3C4D5E");

        // The id is written in lowercase hyphenated form, whatever case it was parsed from.
        Assert.Equal("private-access:route:0b1e2d3c-4f5a-6b7c-8d9e-0f1a2b3c4d5e", PrivateAccessVocabulary.RouteKey(id));
        Assert.Equal("private-access:connection:0b1e2d3c-4f5a-6b7c-8d9e-0f1a2b3c4d5e", PrivateAccessVocabulary.ConnectionKey(id));
    }
}
