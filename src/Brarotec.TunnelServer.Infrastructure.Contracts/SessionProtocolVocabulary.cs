using System;
using System.Linq;

namespace Brarotec.TunnelServer.Infrastructure.Contracts;

/// <summary>
/// Canonical tunnel-protocol string vocabulary.
///
/// Comparisons normalize or exhaustively handle exactly Http and Tcp only.
/// An unknown or future protocol is fail-closed and is never coerced into a
/// canonical value.
/// </summary>
public static class SessionProtocolVocabulary
{
    /// <summary>Canonical string for HTTP tunnels.</summary>
    public const string Http = "Http";

    /// <summary>Canonical string for TCP tunnels.</summary>
    public const string Tcp = "Tcp";

    /// <summary>
    /// Normalizes a protocol string via case-insensitive equality against the
    /// finite canonical set. Returns false (fail-closed) for null, empty,
    /// whitespace, or any unknown/future protocol — never coerces an unknown
    /// value into a canonical value.
    /// </summary>
    public static bool TryCanonicalize(string? value, out string canonical)
    {
        // Assigned first so every false return leaves canonical empty rather than unassigned.
        canonical = string.Empty;

        // Empty, whitespace-only, or any numeric value is not a valid protocol
        // name: a protocol name is never a pure number.
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var trimmed = value.Trim();
        // Enum.TryParse accepts numeric strings such as "1" or "-3" and maps them to enum values,
        // so digit-only or signed input is rejected before parsing to keep numbers from passing as
        // protocol names.
        if (trimmed.All(char.IsDigit) || (trimmed[0] is '+' or '-'))
        {
            return false;
        }

        // Case-insensitive Enum.TryParse, then require the parsed member to be
        // one of the defined SessionProtocol members. No coercion.
        if (!Enum.TryParse<SessionProtocol>(trimmed, ignoreCase: true, out var parsed))
        {
            return false;
        }

        // Guards names Enum.TryParse can accept that are not single defined members, so only a
        // declared SessionProtocol member can come out.
        if (!Enum.IsDefined(typeof(SessionProtocol), parsed))
        {
            return false;
        }

        // Returns the enum member's own name, so "http" or " TCP " comes back in the declared
        // casing.
        canonical = parsed.ToString();
        return true;
    }

    /// <summary>
    /// True only for the exact canonical strings Http or Tcp (case-sensitive).
    /// Use for exhaustive switches that must fail closed on anything else.
    /// </summary>
    public static bool IsCanonical(string? value)
    {
        // Ordinal, case-sensitive match; "http" is false here though TryCanonicalize accepts it.
        return value is Http or Tcp;
    }
}
