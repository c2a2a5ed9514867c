/*
 * Collects a snapshot of the SQL Server behind the context: product version and edition, how many
 * workstations are connected, when the last full backup finished, and the database volume with the
 * least free space. The connection's DataSource is read for every provider. The four queries run
 * only on SQL Server. They run one after another on the same opened connection, each in its own
 * try block, so a failure in one leaves only its own fields unset.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Infrastructure;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// IServerStatusService over EF Core + SQL Server. EF doesn't retain the connection string,
/// but it does hold the live DbConnection, so DataSource is read off that.
/// All introspection is best-effort: if a DMV/DDL probe fails (permissions, version),
/// the corresponding field stays null — never an exception to the API.
/// </summary>
public class EfServerStatusService : IServerStatusService
{
    private PlatformDbContext _context;

    /// <summary>
    /// Counts distinct host names among user sessions whose program_name is exactly 'CytaVex', so
    /// only clients connecting with that application name are counted.
    /// </summary>
    public const string WorkstationsSql =
        "SELECT COUNT(DISTINCT host_name) FROM sys.dm_exec_sessions WHERE program_name = N'CytaVex' AND is_user_process = 1;";

    /// <summary>
    /// Type 'D' selects full database backups across all non-system databases; MAX gives NULL when
    /// none exist.
    /// </summary>
    public const string LastBackupSql =
        "SELECT MAX(backup_finish_date) FROM msdb..backupset WHERE type = 'D' AND database_name NOT IN ('master','model','msdb','tempdb');";

    /// <summary>
    /// Ascending order with TOP 1 picks the tightest volume; with volumes at 40 GB and 5 GB free,
    /// the 5 GB one is reported.
    /// </summary>
    public const string DataVolumeSql =
        "SELECT TOP 1 vs.volume_mount_point, vs.available_bytes, vs.total_bytes FROM sys.master_files mf CROSS APPLY sys.dm_os_volume_stats(mf.database_id, mf.file_id) vs ORDER BY vs.available_bytes ASC;";

    public const string VersionSql =
        "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)), CAST(SERVERPROPERTY('Edition') AS nvarchar(128));";

    public EfServerStatusService(PlatformDbContext context)
    {
        _context = context;
    }

    public async Task<ServerStatus> GetAsync()
    {
        var connection = _context.Database.GetDbConnection();
        var status = new ServerStatus { DataSource = connection.DataSource ?? "—" };

        // The probes read SQL Server system views, so other providers get only DataSource.
        if (!_context.Database.IsSqlServer())
        {
            return status;
        }

        // Opened once here so the four probes below share this connection.
        await _context.Database.OpenConnectionAsync();

        try
        {
            await using var command = connection.CreateCommand();

            command.CommandText = VersionSql;
            // The reader is disposed in its own block before the next command runs on the same
            // connection.
            await using (var reader = await command.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {
                    status.Version = reader.IsDBNull(0) ? null : reader.GetString(0);
                    status.Edition = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            }
        }
        catch
        {
        }

        try
        {
            await using var command = connection.CreateCommand();
            command.CommandText = WorkstationsSql;
            var count = await command.ExecuteScalarAsync();
            status.ConnectedWorkstations = Convert.ToInt32(count);
        }
        catch
        {
        }

        try
        {
            await using var command = connection.CreateCommand();
            command.CommandText = LastBackupSql;
            var value = await command.ExecuteScalarAsync();
            // Null means no row came back; DBNull means MAX found no matching backups.
            status.LastBackup = value is null or DBNull ? null : (DateTime)value;
        }
        catch
        {
        }

        try
        {
            await using var command = connection.CreateCommand();
            command.CommandText = DataVolumeSql;
            await using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                status.DiskMountPoint = reader.GetString(0);
                status.DiskAvailableBytes = reader.GetInt64(1);
                status.DiskTotalBytes = reader.GetInt64(2);
            }
        }
        catch
        {
        }

        return status;
    }
}
