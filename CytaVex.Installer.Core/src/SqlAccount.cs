using System;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Rules for the SQL account the installer grants and hands to the application.
    /// </summary>
    public static class SqlAccount
    {
        /// <summary>The instance's built-in account, which the installer never creates.</summary>
        public const string BuiltIn = "sa";

        /// <summary>The longest login name SQL Server accepts.</summary>
        public const int MaxLength = 128;

        /// <summary>Returns the validation key to display, or null when the name is acceptable.</summary>
        public static string Validate(string login)
        {
            // Null and whitespace-only names become empty and report LoginRequired.
            string trimmed = (login ?? string.Empty).Trim();
            if (trimmed.Length == 0) return "LoginRequired";
            // Length is checked after trimming, so surrounding spaces never count toward 128.
            if (trimmed.Length > MaxLength) return "LoginTooLong";

            foreach (char c in trimmed)
            {
                // Inner spaces are rejected, keeping the name a single unambiguous token in
                // messages and scripts.
                if (char.IsWhiteSpace(c) || char.IsControl(c)) return "LoginInvalid";
                // These are refused outright rather than escaped, so the name stays usable
                // wherever it is placed.
                if (Array.IndexOf(Forbidden, c) >= 0) return "LoginInvalid";
            }
            return null;
        }

        /// <summary>
        /// SQL Server login names compare case-insensitively by default, hence the ordinal
        /// ignore-case check.
        /// </summary>
        public static bool IsBuiltIn(string login) =>
            string.Equals((login ?? string.Empty).Trim(), BuiltIn, StringComparison.OrdinalIgnoreCase);

        // Characters that would break a quoted literal or identifier even with QUOTENAME/quotechar.
        private static readonly char[] Forbidden = { '\'', '"', '[', ']', '\\', ';', '=', '/', '%' };

        /// <summary>
        /// Creates or re-keys the dedicated account, enables it and adds it to sysadmin. @login and
        /// @password travel as parameters; QUOTENAME escapes the text placed into each statement.
        /// </summary>
        public const string EnsureLoginBatch = @"
SET NOCOUNT ON;
DECLARE @statement nvarchar(max);
IF NOT EXISTS (SELECT 1 FROM sys.server_principals WHERE name = @login)
BEGIN
    SET @statement = N'CREATE LOGIN ' + QUOTENAME(@login)
        + N' WITH PASSWORD = ' + QUOTENAME(@password, '''')
        + N', DEFAULT_DATABASE = [master]';
END
ELSE
BEGIN
    SET @statement = N'ALTER LOGIN ' + QUOTENAME(@login)
        + N' WITH PASSWORD = ' + QUOTENAME(@password, '''');
END
EXEC sp_executesql @statement;

SET @statement = N'ALTER LOGIN ' + QUOTENAME(@login) + N' ENABLE';
EXEC sp_executesql @statement;

SET @statement = N'ALTER SERVER ROLE [sysadmin] ADD MEMBER ' + QUOTENAME(@login);
EXEC sp_executesql @statement;
";
    }
}
