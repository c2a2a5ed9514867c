using System;
using System.Collections.Generic;

namespace CytaVex.Users
{
    /// <summary>
    /// The rules a chosen password must satisfy, so every place that sets a password is held to the same line.
    /// </summary>
    public static class PasswordPolicy
    {
        public const int MinimumLength = 8;
        public const int MaximumLength = 128;

        /// <summary>
        /// Compared case-insensitively against the trimmed password, so "QWERTY " also matches.
        /// </summary>
        private static readonly HashSet<string> Known = new(StringComparer.OrdinalIgnoreCase)
        {
            "admin", "user", "123qwe", "password", "motdepasse", "passe", "cytavex",
            "123456", "12345678", "azerty", "qwerty", "0000", "1234", "admin123", "administrateur",
        };

        public static PasswordVerdict Check(string? password, string? userName, bool isCurrentPassword = false)
        {
            // A null password becomes empty, so it is always refused as too short.
            var value = password ?? string.Empty;

            // Leading and trailing spaces do not count toward the minimum, so "  abc   " (8
            // characters) trims to 3 and is refused as too short.
            if (value.Trim().Length < MinimumLength) return PasswordVerdict.TooShort;
            // The maximum counts the untrimmed length, including any surrounding spaces.
            if (value.Length > MaximumLength) return PasswordVerdict.TooLong;

            if (!string.IsNullOrWhiteSpace(userName) && string.Equals(value.Trim(), userName.Trim(), StringComparison.OrdinalIgnoreCase))
                return PasswordVerdict.SameAsUserName;

            if (Known.Contains(value.Trim())) return PasswordVerdict.KnownDefault;

            // Only for logins of four characters or more; below that the test is noise.
            if (!string.IsNullOrWhiteSpace(userName)
                && userName.Trim().Length >= 4
                && value.Contains(userName.Trim(), StringComparison.OrdinalIgnoreCase))
                return PasswordVerdict.SameAsUserName;

            // Unchanged is reported only for a password that passes every other rule, so a weak
            // current password gets its specific refusal instead.
            return isCurrentPassword ? PasswordVerdict.Unchanged : PasswordVerdict.Ok;
        }

        /// <summary>The `Text.*` key for each verdict.</summary>
        public static string MessageKey(PasswordVerdict verdict) => verdict switch
        {
            PasswordVerdict.TooShort      => "PasswordTooShort",
            PasswordVerdict.TooLong       => "PasswordTooLong",
            PasswordVerdict.SameAsUserName => "PasswordIsTheUserName",
            PasswordVerdict.KnownDefault  => "PasswordIsAKnownDefault",
            PasswordVerdict.Unchanged     => "PasswordIsUnchanged",
            _                             => string.Empty,
        };
    }
}
