/*
 * Tests the access vocabulary. The checks cover the machine-name pattern and its length limit,
 * name normalisation, the two client modes with their exact case, and the ToString output of
 * access messages, which must hide their secret fields.
 */
using Brarotec.Contracts.Access;

namespace Brarotec.Tests;

public class AccessTests
{
    /// <summary>
    /// The rows trace the name rule: the name starts with a letter, contains letters, digits or
    /// hyphens, ends with a letter or digit, and uses ASCII only. Upper case is allowed, while
    /// empty and null names are refused.
    /// </summary>
    [Theory]
    [InlineData("a", true)]
    [InlineData("web-01", true)]
    [InlineData("Web-01", true)]
    [InlineData("1web", false)]
    [InlineData("web-", false)]
    [InlineData("-web", false)]
    [InlineData("web_01", false)]
    [InlineData("wéb", false)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public void IsMachineNameFollowsThePattern(string? name, bool valid)
    {
        Assert.Equal(valid, AccessVocabulary.IsMachineName(name));
    }

    [Fact]
    public void MachineNameLengthNormalizationAndClientModes()
    {
        // Sixty-three characters is the longest name that passes; 64 fails.
        Assert.True(AccessVocabulary.IsMachineName("a" + new string('b', 62)));
        Assert.False(AccessVocabulary.IsMachineName("a" + new string('b', 63)));
        // A trailing newline is refused even though the rest of the name matches.
        Assert.False(AccessVocabulary.IsMachineName("web\n"));

        // A valid name comes back in lower case; an invalid name makes NormalizeName throw rather
        // than return something.
        Assert.Equal("web-01", AccessVocabulary.NormalizeName("Web-01"));
        Assert.Throws<ArgumentException>(() => AccessVocabulary.NormalizeName("web-"));

        Assert.True(AccessVocabulary.IsClientMode("native-ssh"));
        Assert.True(AccessVocabulary.IsClientMode("browser-ssh"));
        // The client-mode check is case-sensitive: only the exact lower-case spellings pass.
        Assert.False(AccessVocabulary.IsClientMode("Native-SSH"));
    }

    [Fact]
    public void TextFormsNeverShowTicketsSecretsOrPermits()
    {
        const string secret = "s3cr3t-value-that-must-not-leak";
        var id = Guid.NewGuid();
        // Every message puts the same secret into its sensitive field. Select is lazy, so the
        // ToString calls run while Assert.All enumerates.
        var texts = new object[]
        {
            new AccessConnectionResponse { ConnectionId = id, ConsumerTicket = secret },
            new RenewAccessConnectionRequest { ConsumerTicket = secret },
            new AccessAuthorizationLeaseMessage { Ticket = secret },
            new RegisterAccessMachineRequest { MachineId = id, CredentialSecret = secret },
            new AccessAgentAttachRequest { MachineId = id, CredentialSecret = secret },
            new AccessBindPermitResponse { TunnelId = id, BindPermit = secret },
            new ReadAccessConnectionContextRequest { ConsumerTicket = secret },
        }.Select(o => o.ToString()!);

        Assert.All(texts, text =>
        {
            Assert.DoesNotContain(secret, text);
            Assert.Contains("redacted", text);
        });
        // Redaction hides only the secret; the identifier on the same message stays readable.
        Assert.Contains(id.ToString(), new AccessBindPermitResponse { TunnelId = id, BindPermit = secret }.ToString());
    }
}
