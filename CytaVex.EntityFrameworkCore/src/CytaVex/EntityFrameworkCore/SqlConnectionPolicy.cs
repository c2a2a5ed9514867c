using Microsoft.Data.SqlClient;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Connection rules every workstation applies to the configured SQL Server string. A string that
/// is not a SQL Server connection string throws ArgumentException.
/// </summary>
public static class SqlConnectionPolicy
{
    public static string Apply(string connectionString)
    {
        var builder = new SqlConnectionStringBuilder(connectionString);
        // The server certificate of an on-premise SQL Server is usually self-signed; a string that
        // says nothing about it trusts it rather than failing the encrypted connection.
        if (!ContainsKey(connectionString, "TrustServerCertificate") && !ContainsKey(connectionString, "Trust Server Certificate"))
            builder.TrustServerCertificate = true;
        return builder.ConnectionString;
    }

    private static bool ContainsKey(string connectionString, string key)
        => connectionString.Contains(key + "=", StringComparison.OrdinalIgnoreCase)
           || connectionString.Contains(key + " =", StringComparison.OrdinalIgnoreCase);
}
