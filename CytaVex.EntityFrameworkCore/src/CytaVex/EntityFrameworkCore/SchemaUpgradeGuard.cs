using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// Startup guards for a shared SQL Server database: a version check against newer schemas and a
/// cross-workstation lock around migrations.
/// </summary>
public static class SchemaUpgradeGuard
{
    /// <summary>True when the database has migrations this build has never heard of —
    /// i.e. it was upgraded by a newer CytaVex, and running on would be unsafe.</summary>
    public static bool IsClientTooOld(
        System.Collections.Generic.IEnumerable<string> appliedMigrations,
        System.Collections.Generic.IEnumerable<string> knownMigrations)
    {
        // Only applied migrations unknown to this build count. Known migrations that are still
        // pending are the normal upgrade case and return false. An empty applied list always gives
        // false.
        return appliedMigrations.Except(knownMigrations).Any();
    }

    public static async Task EnsureClientCanUseDatabaseAsync(DatabaseFacade database)
    {
        if (!database.IsSqlServer())
        {
            return;
        }

        if (!await database.CanConnectAsync())
        {
            return; // fresh database — nothing to be too old for
        }

        var appliedMigrations = await database.GetAppliedMigrationsAsync();
        var knownMigrations = database.GetMigrations();

        if (IsClientTooOld(appliedMigrations, knownMigrations))
        {
            // Plain French, no jargon: this is what a lawyer will read.
            throw new Infrastructure.StartupRefusalException(
                "La base de données a été mise à jour par une version plus récente d'CytaVex : " +
                "cette installation est trop ancienne pour l'utiliser sans risque. " +
                "Mettez à jour CytaVex sur ce poste (menu Aide → Vérifier les mises à jour, " +
                "ou réinstallez la dernière version), puis relancez. (Database schema is ahead of this client.)");
        }
    }

    /// <summary>
    /// Takes an application lock inside the database for the duration of a schema
    /// change. Server-wide — covers local and network clients alike — and
    /// session-scoped so a crash releases it automatically.
    /// Queues behind another starting client rather than racing; refuses with
    /// StartupRefusalException on timeout, before any data has been touched.
    /// </summary>
    public static async Task<IAsyncDisposable> AcquireMigrationLockAsync(
        DatabaseFacade database,
        int timeoutSeconds = 180)
    {
        // With no server-side database to lock (another provider, or a database that does not
        // exist yet), a do-nothing lock is returned so callers can always dispose the result.
        if (!database.IsSqlServer() || !await database.CanConnectAsync())
        {
            return NoopLock.Instance;
        }

        var connection = database.GetDbConnection();
        var wasOpen = connection.State == ConnectionState.Open;
        if (!wasOpen)
        {
            await connection.OpenAsync();
        }

        // First try is instantaneous.
        if (await TryAcquireAsync(connection, timeoutMs: 0, timeoutSeconds))
        {
            return new SessionLock(database, wasOpen);
        }

        Infrastructure.StartupProgress.Report(
            "Base de données en cours de mise à jour par un autre poste… Cette attente est normale, l'application démarrera ensuite.");

        // The wait is given in milliseconds to sp_getapplock. For example, the default 180 s
        // becomes 180000 ms.
        if (await TryAcquireAsync(connection, timeoutSeconds * 1000, timeoutSeconds))
        {
            return new SessionLock(database, wasOpen);
        }

        // On refusal the connection goes back to the state the caller gave it. On success it stays
        // open, because the session-owned lock lives as long as the session does.
        if (!wasOpen)
        {
            await connection.CloseAsync();
        }

        throw new Infrastructure.StartupRefusalException(
            "Un autre poste est en train de mettre à jour la base de données CytaVex. " +
            "Patientez la fin de sa mise à jour (quelques minutes), puis relancez l'application. " +
            "(Schema upgrade lock held by another client.)");
    }

    private static async Task<bool> TryAcquireAsync(
        DbConnection connection, int timeoutMs, int commandTimeoutSeconds)
    {
        using var command = connection.CreateCommand();
        command.CommandText = """
            DECLARE @result int;
            EXEC @result = sp_getapplock
                @Resource = 'CytaVex.SchemaUpgrade',
                @LockMode = 'Exclusive',
                @LockOwner = 'Session',
                @LockTimeout = @timeoutMs;
            SELECT @result;
            """;
        var timeout = command.CreateParameter();
        timeout.ParameterName = "@timeoutMs";
        timeout.Value = timeoutMs;
        command.Parameters.Add(timeout);
        // The command timeout is 30 s longer than the lock wait, so the server-side wait ends with
        // a result code rather than the client cancelling the command first.
        command.CommandTimeout = commandTimeoutSeconds + 30;
        // sp_getapplock returns 0 or 1 when it is granted and a negative code on timeout, deadlock
        // or error.
        return Convert.ToInt32(await command.ExecuteScalarAsync()) >= 0;
    }

    private sealed class NoopLock : IAsyncDisposable
    {
        public static readonly NoopLock Instance = new();
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    private sealed class SessionLock : IAsyncDisposable
    {
        private readonly DatabaseFacade database;
        private readonly bool wasOpen;

        public SessionLock(DatabaseFacade database, bool wasOpen)
        {
            this.database = database;
            this.wasOpen = wasOpen;
        }

        public async ValueTask DisposeAsync()
        {
            // Disposal never throws: a failed release is swallowed, since closing the session also
            // frees a session-owned lock.
            var connection = database.GetDbConnection();
            try
            {
                if (connection.State == ConnectionState.Open)
                {
                    using var command = connection.CreateCommand();
                    command.CommandText =
                        "EXEC sp_releaseapplock @Resource = 'CytaVex.SchemaUpgrade', @LockOwner = 'Session';";
                    await command.ExecuteNonQueryAsync();
                }
            }
            catch
            {
                // Connection already gone — the server released the lock with the session.
            }
            finally
            {
                // The connection is left open when the caller had it open before the lock was
                // taken.
                if (!wasOpen && connection.State == ConnectionState.Open)
                {
                    await connection.CloseAsync();
                }
            }
        }
    }
}
