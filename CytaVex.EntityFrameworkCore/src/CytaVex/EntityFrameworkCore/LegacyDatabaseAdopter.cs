using System.Data;
using System.Data.Common;
using CytaVex.Infrastructure;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// First start: a database produced by the historical builder has the platform TABLES but no
/// <c>__EFMigrationsHistory</c>. Applying the baseline migration to it would fail — so the adopter
/// records the baseline as applied, after a backup. It verifies the historical tables are really
/// there first and refuses loudly when the schema diverged from the baseline.
/// </summary>
public static class LegacyDatabaseAdopter
{
    /// <summary>
    /// This must exactly equal the baseline migration's id. It is both looked up in and inserted
    /// into __EFMigrationsHistory.
    /// </summary>
    public const string BaselineMigrationId = "20241123103614_version1.0.0";

    /// <summary>Adoption decision from the three schema probes.</summary>
    public static LegacyAdoptionDecision Decide(bool hasBaselineEntry, bool hasLegacyCoreTables, bool hasPostBaselineMarkers)
    {
        // The checks run in order. A recorded baseline wins even if the markers exist, and tables
        // missing means a fresh database whatever the markers say.
        if (hasBaselineEntry) return LegacyAdoptionDecision.NotNeeded;      // baseline already recorded
        if (!hasLegacyCoreTables) return LegacyAdoptionDecision.NotNeeded;  // empty/fresh database: migrate creates everything
        if (!hasPostBaselineMarkers) return LegacyAdoptionDecision.Adopted;  // pristine legacy at the baseline
        return LegacyAdoptionDecision.RefusedDiverged;                       // legacy schema that doesn't match the baseline
    }

    /// <summary>Backs up and adopts when needed. Idempotent: a no-op once the baseline entry exists.</summary>
    public static async Task<LegacyAdoptionDecision> AdoptIfNeededAsync(DatabaseFacade database, bool takeBackup = true)
    {
        // For other providers, and when the database cannot be reached, adoption is skipped and
        // the decision is left to the caller's migration step.
        if (!database.IsSqlServer()) return LegacyAdoptionDecision.NotNeeded; // other providers: migrate directly
        if (!await database.CanConnectAsync()) return LegacyAdoptionDecision.NotNeeded;

        var connection = database.GetDbConnection();
        // An already-open connection belongs to the caller and is left open. Only a connection
        // opened here is closed in finally.
        var wasOpen = connection.State == ConnectionState.Open;
        if (!wasOpen) await connection.OpenAsync();
        try
        {
            var hasBaseline = await ScalarBoolAsync(connection,
                @"SELECT CASE WHEN EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                    WHERE TABLE_NAME = '__EFMigrationsHistory')
                THEN 1 ELSE 0 END")
                && await ScalarBoolAsync(connection,
                @"SELECT CASE WHEN EXISTS (
                    SELECT 1 FROM [__EFMigrationsHistory]
                    WHERE [MigrationId] = '" + BaselineMigrationId + @"')
                THEN 1 ELSE 0 END");
            var hasLegacyCore = await ScalarBoolAsync(connection,
                @"SELECT CASE WHEN EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                    WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = 'AbpUsers')
                AND EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.TABLES
                    WHERE TABLE_SCHEMA = 'clients' AND TABLE_NAME = 'Client')
                THEN 1 ELSE 0 END");
            // The City column on clients.Client is the only probe for divergence. If it is present
            // on a legacy database without the baseline entry, adoption is refused.
            var hasMarkers = await ScalarBoolAsync(connection,
                @"SELECT CASE WHEN EXISTS (
                    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
                    WHERE TABLE_SCHEMA = 'clients' AND TABLE_NAME = 'Client'
                      AND COLUMN_NAME = 'City')
                THEN 1 ELSE 0 END");

            var decision = Decide(hasBaseline, hasLegacyCore, hasMarkers);

            if (decision == LegacyAdoptionDecision.RefusedDiverged)
            {
                // French first (primary audience), English in parentheses.
                throw new StartupRefusalException(
                    "La base de données existante provient d'une version ancienne d'CytaVex dont le schéma ne correspond pas au point de bascule attendu — l'adoption automatique est refusée pour protéger les données. Contactez le support. (Legacy database schema diverged from the migration baseline; automatic adoption refused to protect the data.)");
            }

            if (decision == LegacyAdoptionDecision.Adopted)
            {
                // The backup or copy runs before any write. If it fails, StartupRefusalException
                // is thrown and neither the history table nor the row is created.
                if (takeBackup)
                {
                    if (await IsAzureSqlDatabaseAsync(connection)) await CreateAzureCopyAsync(connection, database.GetConnectionString());
                    else await BackupAsync(connection);
                }
                // Both statements are guarded by IF NOT EXISTS, so running them again after a
                // partial failure creates no duplicate table or primary-key row.
                await ExecuteAsync(connection, @"IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES
               WHERE TABLE_NAME = '__EFMigrationsHistory')
CREATE TABLE [__EFMigrationsHistory] (
    [MigrationId] nvarchar(150) NOT NULL,
    [ProductVersion] nvarchar(32) NOT NULL,
    CONSTRAINT [PK___EFMigrationsHistory] PRIMARY KEY ([MigrationId]));");
                // ProductVersion holds 'adopted' instead of an EF version. This marks rows written
                // here rather than by the migrator.
                await ExecuteAsync(connection, @"IF NOT EXISTS (SELECT 1 FROM [__EFMigrationsHistory]
               WHERE [MigrationId] = '" + BaselineMigrationId + @"')
INSERT INTO [__EFMigrationsHistory] ([MigrationId], [ProductVersion])
VALUES ('" + BaselineMigrationId + @"', N'adopted');");
            }

            return decision;
        }
        finally
        {
            if (!wasOpen) await connection.CloseAsync();
        }
    }

    private static async Task BackupAsync(DbConnection connection)
    {
        // Closing brackets are doubled so the name stays inside the [ ] identifier quotes. The
        // single quotes in the file name are doubled for the N'' literal.
        var database = connection.Database.Replace("]", "]]");
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        // The path is relative, so the server writes the .bak to its own default backup directory,
        // not the application's. An example name is Db-pre-adoption-20250101-120000.bak.
        var file = $"{connection.Database}-pre-adoption-{stamp}.bak".Replace("'", "''");

        // French first (primary audience), English in parentheses.
        var reason = "La sauvegarde de sécurité avant adoption de la base a échoué — adoption annulée, la base n'a pas été modifiée. (Pre-adoption backup failed: ";
        // The 600-second timeout allows for large databases; the default of 60 used by
        // ExecuteAsync would cut a backup short.
        try { await ExecuteAsync(connection, $"BACKUP DATABASE [{database}] TO DISK = N'{file}'", timeoutSeconds: 600); }
        catch (Exception ex) { throw new StartupRefusalException(reason + ex.Message + ")", ex); }
    }

    /// <summary>SERVERPROPERTY('EngineEdition') = 5 is Azure SQL Database.</summary>
    private static async Task<bool> IsAzureSqlDatabaseAsync(DbConnection connection)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT CAST(SERVERPROPERTY('EngineEdition') AS int)";
        return Convert.ToInt32(await command.ExecuteScalarAsync()) == 5;
    }

    /// <summary>
    /// Azure SQL Database has no BACKUP DATABASE. The copy is the equivalent safety net:
    /// CREATE DATABASE ... AS COPY OF, run against master (the app's own user must then be a
    /// server administrator — reported in the failure message).
    /// </summary>
    private static async Task CreateAzureCopyAsync(DbConnection connection, string connectionString)
    {
        var databaseName = connection.Database;
        // The stamp has minute precision, so two attempts within the same minute produce the same
        // name and the second CREATE fails.
        var copyName = $"{databaseName}_avant_adoption_{DateTime.Now:yyyyMMdd_HHmm}";
        // French first (primary audience), English in parentheses.
        var reason = "La copie de sécurité de la base Azure avant adoption a échoué — adoption annulée, la base n'a pas été modifiée. Vérifiez que l'utilisateur SQL est administrateur du serveur (la copie de base l'exige), puis relancez. (Pre-adoption Azure copy failed: ";
        try
        {
            // This is a separate connection to master, because CREATE DATABASE AS COPY OF must be
            // run there. It uses the same credentials as the app connection, taken from the
            // configured connection string: an opened connection no longer shows its password.
            var masterStr = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = "master" }.ConnectionString;
            await using var master = new SqlConnection(masterStr);
            await master.OpenAsync();

            await using (var create = master.CreateCommand())
            {
                create.CommandTimeout = 120;
                create.CommandText = $"CREATE DATABASE [{copyName.Replace("]", "]]")}] AS COPY OF [{databaseName.Replace("]", "]]")}]";
                await create.ExecuteNonQueryAsync();
            }

            // The copy runs asynchronously on the service — wait for it to come ONLINE (bounded).
            var deadline = DateTime.UtcNow.AddMinutes(20);
            // Polling every 5 seconds for up to 20 minutes allows about 240 probes. The Delay
            // comes first, so the first check runs 5 seconds after CREATE.
            while (DateTime.UtcNow < deadline)
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                await using var probe = master.CreateCommand();
                probe.CommandText = "SELECT state_desc FROM sys.databases WHERE name = @name";
                probe.Parameters.Add(new SqlParameter("@name", copyName));
                var state = (await probe.ExecuteScalarAsync())?.ToString();
                if (state == "ONLINE") return;
                // A missing row or SUSPECT state is final and aborts at once. Other states, such
                // as COPYING, keep the loop polling.
                if (state is null or "SUSPECT") throw new InvalidOperationException("copy state: " + (state ?? "missing"));
            }
            throw new TimeoutException("database copy not online after 20 minutes");
        }
        catch (Exception ex) { throw new StartupRefusalException(reason + ex.Message + ")", ex); }
    }

    private static async Task<bool> ScalarBoolAsync(DbConnection connection, string sql)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        // The probes return CASE 1/0, so anything other than 1 is treated as false.
        return Convert.ToInt32(await command.ExecuteScalarAsync()) == 1;
    }

    private static async Task ExecuteAsync(DbConnection connection, string sql, int timeoutSeconds = 60)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = timeoutSeconds;
        await command.ExecuteNonQueryAsync();
    }
}
