/*
 * Plain data holders for database statistics, backup listings, connection settings,
 * connection-test outcomes and server status, with no behaviour beyond defaults and one display
 * string.
 */
namespace CytaVex.Infrastructure;

public class DatabaseTableStats
{
    public string Table { get; set; } = null!;

    public long Rows { get; set; }
}

public class DatabaseStats
{
    public string DatabaseName { get; set; } = null!;

    public double DataSizeMb { get; set; }

    public double LogSizeMb { get; set; }

    public long TotalRows { get; set; }

    public List<DatabaseTableStats> TopTables { get; set; } = new();
}

public class DatabaseBackupInfo
{
    public DateTime FinishedAt { get; set; }

    public string Path { get; set; } = null!;

    public double SizeMb { get; set; }

    /// <summary>
    /// Shows only the finish time and the backup's file name, not its folder, e.g. "05/03/2024
    /// 14:30 — nightly.bak".
    /// </summary>
    public override string ToString() =>
        $"{FinishedAt:dd/MM/yyyy HH:mm} — {System.IO.Path.GetFileName(Path)}";
}

public sealed class DatabaseConnectionInfo
{
    /// <summary>
    /// Defaults target a local server on the usual SQL Server port with the CytaVex database and
    /// empty credentials.
    /// </summary>
    public string Host { get; set; } = "localhost";

    public int Port { get; set; } = 1433;

    public string Database { get; set; } = "CytaVex";

    public string UserId { get; set; } = "";

    public string Password { get; set; } = "";

    /// <summary>
    /// Left nullable so "not specified" stays distinct from an explicit true or false.
    /// </summary>
    public bool? TrustServerCertificate { get; set; }
}

public sealed class DatabaseTestResult
{
    public bool Success { get; init; }

    /// <summary>
    /// Separates a reachable server lacking the database from other failures, whose text goes in
    /// Error.
    /// </summary>
    public bool DatabaseMissing { get; init; }

    public string? Error { get; init; }
}

public class ServerStatus
{
    public string DataSource { get; set; } = "—";

    public string? Version { get; set; }

    public string? Edition { get; set; }

    public int? ConnectedWorkstations { get; set; }

    public DateTime? LastBackup { get; set; }

    public string? DiskMountPoint { get; set; }

    public long? DiskAvailableBytes { get; set; }

    public long? DiskTotalBytes { get; set; }
}
