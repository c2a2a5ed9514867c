/*
 * Turns a SQL Server connection string into editable fields and back, sorts its host into local,
 * LAN, Azure SQL or remote, tests it and writes it into a per-user JSON file. Parse and Build
 * mirror each other on the port: Build leaves out 0 or 1433, and Parse fills in 1433 when none is
 * written. The test applies SqlConnectionPolicy first, so it uses the same certificate rule as the
 * start.
 */
using System.Net;
using System.Text.Json.Nodes;
using CytaVex.Infrastructure;
using Microsoft.Data.SqlClient;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Reads, classifies, tests and saves the SQL Server connection string of the workstation. The
/// saved string goes to the per-user appsettings.local.json that the start reads last.
/// </summary>
public sealed class SqlDatabaseSetupService : IDatabaseSetupService
{
    private const int DefaultPort = 1433;
    // SQL Server error 4060: the login reached the server, but the database does not exist.
    private const int CannotOpenDatabase = 4060;

    public string UserOverridePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CytaVex", "appsettings.local.json");

    public DatabaseConnectionInfo Parse(string connectionString)
    {
        var info = new DatabaseConnectionInfo();
        if (string.IsNullOrWhiteSpace(connectionString)) return info;

        var builder = new SqlConnectionStringBuilder(connectionString);
        var dataSource = builder.DataSource ?? "";
        if (dataSource.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)) dataSource = dataSource[4..];
        var comma = dataSource.IndexOf(',');
        info.Host = comma < 0 ? dataSource : dataSource[..comma];
        // "tcp:PC1,1444" gives host PC1 and port 1444, while "PC1\SQLEXPRESS" gives port 1433, and
        // a port that does not parse also falls back to 1433.
        info.Port = comma >= 0 && int.TryParse(dataSource[(comma + 1)..], out var port) ? port : DefaultPort;
        info.Database = builder.InitialCatalog;
        info.UserId = builder.UserID;
        info.Password = builder.Password;
        // Null when the text does not contain TrustServerCertificate, so Build then leaves the
        // keyword out and SqlConnectionPolicy can apply its default; the spaced form "Trust Server
        // Certificate" also gives null here.
        info.TrustServerCertificate = builder.ContainsKey("TrustServerCertificate") && connectionString.Contains("TrustServerCertificate", StringComparison.OrdinalIgnoreCase)
            ? builder.TrustServerCertificate
            : null;
        return info;
    }

    public DatabaseTargetKind ClassifyTarget(string host)
    {
        host = (host ?? "").Trim();
        // The instance part after a backslash is dropped, so "PC1\SQLEXPRESS" is judged by "PC1".
        var name = host.Split('\\')[0];
        if (name.EndsWith(".database.windows.net", StringComparison.OrdinalIgnoreCase)) return DatabaseTargetKind.AzureSql;
        if (name is "" or "." or "(local)" || name.StartsWith("(localdb)", StringComparison.OrdinalIgnoreCase)
            || name.Equals("localhost", StringComparison.OrdinalIgnoreCase)
            || name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            return DatabaseTargetKind.Local;
        if (IPAddress.TryParse(name, out var address))
        {
            if (IPAddress.IsLoopback(address)) return DatabaseTargetKind.Local;
            var b = address.GetAddressBytes();
            var isPrivate = b.Length == 4 && (b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168));
            return isPrivate ? DatabaseTargetKind.Lan : DatabaseTargetKind.Remote;
        }
        // A bare machine name or a .local name is on the office network.
        return !name.Contains('.') || name.EndsWith(".local", StringComparison.OrdinalIgnoreCase)
            ? DatabaseTargetKind.Lan
            : DatabaseTargetKind.Remote;
    }

    public string Build(DatabaseConnectionInfo info)
    {
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = info.Port is 0 or DefaultPort ? info.Host : $"{info.Host},{info.Port}",
            InitialCatalog = info.Database,
        };
        // With no user id, Windows authentication is used and any stored password is not written.
        if (string.IsNullOrWhiteSpace(info.UserId))
            builder.IntegratedSecurity = true;
        else
        {
            builder.UserID = info.UserId;
            builder.Password = info.Password;
        }
        // Only an explicit choice is written, so null keeps the keyword out of the string.
        if (info.TrustServerCertificate is { } trust)
            builder.TrustServerCertificate = trust;
        return builder.ConnectionString;
    }

    public async Task<DatabaseTestResult> TestAsync(string connectionString)
    {
        try
        {
            await using var connection = new SqlConnection(SqlConnectionPolicy.Apply(connectionString));
            await connection.OpenAsync();
            return new DatabaseTestResult { Success = true };
        }
        catch (SqlException ex) when (ex.Number == CannotOpenDatabase)
        {
            // The server answers: the start creates the database.
            return new DatabaseTestResult { DatabaseMissing = true, Error = ex.Message };
        }
        catch (Exception ex)
        {
            // Any other failure, including a string that is not a SQL Server connection string,
            // comes back as an error message instead of throwing.
            return new DatabaseTestResult { Error = ex.Message };
        }
    }

    public void SaveUserOverride(string connectionString)
    {
        // Creates the CytaVex folder under roaming AppData on the first save.
        Directory.CreateDirectory(Path.GetDirectoryName(UserOverridePath)!);
        // Other settings already in the file are kept; only ConnectionStrings:Default is replaced.
        var root = File.Exists(UserOverridePath)
            ? JsonNode.Parse(File.ReadAllText(UserOverridePath)) as JsonObject ?? new JsonObject()
            : new JsonObject();
        // A ConnectionStrings value that is not an object, such as a plain string, is replaced by
        // an empty object.
        if (root["ConnectionStrings"] is not JsonObject strings)
            root["ConnectionStrings"] = strings = new JsonObject();
        strings["Default"] = connectionString;
        File.WriteAllText(UserOverridePath, root.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
    }
}
