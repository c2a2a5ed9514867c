using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.EntityFrameworkCore;

/// <summary>Takes a safety backup of the database before pending migrations are applied,
/// on SQL Server engines the company runs itself; managed Azure engines are skipped.</summary>
public static class PreMigrationBackup
{
    /// <summary>Decides from the outside, so the decision is tested, not implied.
    ///
    /// Azure-managed engine editions own their backups and do not take an ordinary
    /// BACKUP to the server's disk, so they are skipped. Every other edition is one
    /// the company runs itself — up to and including Express — and takes the
    /// ordinary backup.</summary>
    public static PreMigrationBackupDecision Decide(
        bool isSqlServer,
        bool databaseExists,
        bool hasPendingMigrations,
        int engineEdition)
    {
        // Any one of these means there is nothing worth backing up, and the engine is never
        // queried.
        if (!isSqlServer || !databaseExists || !hasPendingMigrations)
        {
            return PreMigrationBackupDecision.NotNeeded;
        }

        // Engine editions 5, 6, 8 and 11 count as managed; any other value, including 0, leads to
        // a backup.
        var engineIsManagedByAzure = engineEdition is 5 or 6 or 8 or 11;

        return engineIsManagedByAzure
            ? PreMigrationBackupDecision.SkippedManagedEngine
            : PreMigrationBackupDecision.BackUp;
    }

    /// <summary>
    /// Returns the decision it acted on. A failed backup throws StartupRefusalException instead, so
    /// the schema is never migrated past a backup that did not complete.
    /// </summary>
    public static async Task<PreMigrationBackupDecision> BackupIfMigrationsPendingAsync(
        DatabaseFacade database,
        string targetVersion)
    {
        if (!database.IsSqlServer())
        {
            return PreMigrationBackupDecision.NotNeeded;
        }

        if (!await database.CanConnectAsync())
        {
            // Fresh database: nothing to protect.
            return PreMigrationBackupDecision.NotNeeded;
        }

        var pendingMigrations = await database.GetPendingMigrationsAsync();
        var hasPendingMigrations = pendingMigrations.Any();

        var connection = database.GetDbConnection();
        // The connection may belong to the caller; it is only closed here when it was opened here.
        var wasOpen = connection.State == ConnectionState.Open;

        if (!wasOpen)
        {
            await connection.OpenAsync();
        }

        try
        {
            // The edition is only read when migrations are pending; 0 stands in otherwise, and
            // Decide then returns NotNeeded before the edition is looked at.
            var engineEdition = hasPendingMigrations
                ? await EngineEditionAsync(connection)
                : 0;

            var decision = Decide(true, true, hasPendingMigrations, engineEdition);

            if (decision == PreMigrationBackupDecision.BackUp)
            {
                // The name goes between brackets, the path between quotes: each is
                // escaped for its own delimiter so the result is still one statement.
                var databaseName = connection.Database.Replace("]", "]]");
                // A relative file name, so the server writes it to its default backup directory.
                // DateTime.Now is the server-independent local time of this client, with second
                // resolution, so two runs within one second produce the same name.
                var backupPath =
                    $"{connection.Database}-avant-{targetVersion}-{DateTime.Now:yyyyMMdd-HHmmss}.bak"
                        .Replace("'", "''");

                try
                {
                    using var command = connection.CreateCommand();
                    command.CommandText =
                        $"BACKUP DATABASE [{databaseName}] TO DISK = N'{backupPath}'";
                    // Ten minutes, because a full backup of a large database can outlast the
                    // default 30-second command timeout.
                    command.CommandTimeout = 600;
                    await command.ExecuteNonQueryAsync();
                }
                catch (Exception ex)
                {
                    throw new Infrastructure.StartupRefusalException(
                        "La sauvegarde de sécurité avant la mise à jour de la base de données a échoué — " +
                        "la mise à jour du schéma n'a pas été appliquée et la base n'a pas été modifiée. " +
                        "Vérifiez l'espace disque et les droits BACKUP du serveur SQL, puis relancez l'application. " +
                        "Le fichier de sauvegarde est écrit dans le répertoire de sauvegarde par défaut du serveur SQL. " +
                        $"(Pre-migration backup failed: {ex.Message})",
                        ex);
                }
            }

            return decision;
        }
        finally
        {
            if (!wasOpen)
            {
                await connection.CloseAsync();
            }
        }
    }

    private static async Task<int> EngineEditionAsync(DbConnection connection)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT CAST(SERVERPROPERTY('EngineEdition') AS int)";
        return Convert.ToInt32(await command.ExecuteScalarAsync());
    }
}
