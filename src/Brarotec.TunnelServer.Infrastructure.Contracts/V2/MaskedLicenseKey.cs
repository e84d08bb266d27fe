using System;

namespace Brarotec.TunnelServer.Infrastructure.Contracts.V2
{
    /// <summary>
    /// Represents a masked license key that displays only "****" followed by the last 6 characters.
    /// </summary>
    public sealed class MaskedLicenseKey : IEquatable<MaskedLicenseKey>
    {
        /// <summary>
        /// Kept only for equality and hashing; ToString never exposes it.
        /// </summary>
        private readonly string _fullKey;
        private readonly string _masked;
        private const int TailLength = 6;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaskedLicenseKey"/> class.
        /// </summary>
        /// <param name="fullKey">The full license key to mask.</param>
        public MaskedLicenseKey(string fullKey)
        {
            // Whitespace-only keys are rejected too. Keys that merely contain spaces pass.
            if (string.IsNullOrWhiteSpace(fullKey))
                throw new ArgumentException("License key cannot be null or empty", nameof(fullKey));
            
            if (fullKey.Length < TailLength)
                throw new ArgumentException($"License key must be at least {TailLength} characters long", nameof(fullKey));

            _fullKey = fullKey;
            // Computed once, because the key is immutable.
            _masked = MaskKey(fullKey);
        }

        /// <summary>
        /// Produces "****" plus the last 6 characters, e.g. "LIC-0000-ABCDEF" gives "****ABCDEF",
        /// whatever the key's length.
        /// </summary>
        private static string MaskKey(string key)
        {
            if (key.Length < TailLength)
                return key;

            // Return masked format: **** followed by the last 6 characters
            return "****" + key.Substring(key.Length - TailLength);
        }

        /// <summary>
        /// Returns the masked representation of the license key.
        /// </summary>
        /// <returns>A masked string displaying "****" followed by the last 6 characters.</returns>
        public override string ToString() => _masked;

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public bool Equals(MaskedLicenseKey? other)
        {
            // Equality uses the full key, so two keys with the same visible tail can still differ.
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Ordinal, case-sensitive comparison: "abc123" and "ABC123" are not equal.
            return _fullKey == other._fullKey;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object? obj) => obj is MaskedLicenseKey other && Equals(other);

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode() => _fullKey.GetHashCode();

        /// <summary>
        /// Determines whether two specified instances of <see cref="MaskedLicenseKey"/> are equal.
        /// </summary>
        /// <param name="left">The first object to compare.</param>
        /// <param name="right">The second object to compare.</param>
        /// <returns>true if left and right represent the same value; otherwise, false.</returns>
        public static bool operator ==(MaskedLicenseKey? left, MaskedLicenseKey? right)
        {
            // Two nulls compare equal. A null on the right is handled by Equals.
            if (left is null) return right is null;
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether two specified instances of <see cref="MaskedLicenseKey"/> are not equal.
        /// </summary>
        /// <param name="left">The first object to compare.</param>
        /// <param name="right">The second object to compare.</param>
        /// <returns>true if left and right do not represent the same value; otherwise, false.</returns>
        public static bool operator !=(MaskedLicenseKey? left, MaskedLicenseKey? right)
        {
            // Defined through == so the two operators always agree, including on nulls.
            return !(left == right);
        }

        /// <summary>
        /// Converts a full license key string to a MaskedLicenseKey instance.
        /// </summary>
        /// <param name="fullKey">The full license key to convert.</param>
        /// <returns>A new MaskedLicenseKey instance.</returns>
        public static implicit operator MaskedLicenseKey(string fullKey) => new MaskedLicenseKey(fullKey);
    }
}
