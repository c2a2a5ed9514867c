/*
 * Runs a full backup of each online user database on the local SQL Server instance and turns the
 * outcome into a localized sentence for the tray. Run finds the instance through Probes, opens one
 * connection, reads the instance's default backup folder and lists the databases. It then backs
 * them up one after another on that same connection. After each successful backup, older files for
 * that database are pruned through BackupFiles. A SqlException on one database is logged and the
 * loop moves on; any other exception ends the run with the failure sentence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using CytaVex.Installer.Core;

namespace CytaVex.ServerTray
{
    /// <summary>
    /// "Back up now": a full backup of every business database of the local instance into the
    /// instance's backup folder, named and thinned out by <see cref="BackupFiles"/>.
    /// </summary>
    internal static class BackupRunner
    {
        /// <summary>Runs the backup and returns the sentence the tray shows.</summary>
        public static string Run()
        {
            try
            {
                var instance = Probes.FindLocalInstance();
                if (instance == null) return Loc.T("BackupNoInstance");

                using (var connection = new SqlConnection(Probes.ConnectionString(instance)))
                {
                    connection.Open();
                    // ExecuteScalar gives DBNull for a NULL property, and the as-cast turns that
                    // into null.
                    var folder = Scalar(connection, "SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000));") as string;
                    var databases = UserDatabases(connection);
                    if (databases.Count == 0) return Loc.T("BackupNoUserDatabase");

                    var done = 0;
                    var failed = new List<string>();
                    foreach (var database in databases)
                    {
                        // With no folder read, the path falls back to the bare file name; each
                        // database gets its own name built from the current local time.
                        var path = Path.Combine(folder ?? string.Empty, BackupFiles.FileName(database, DateTime.Now));
                        try
                        {
                            // The name and path go in as parameters, not spliced into the SQL;
                            // WITH INIT overwrites a file already at that path, and CHECKSUM has
                            // SQL Server verify page checksums while writing.
                            using (var backup = new SqlCommand(
                                       "BACKUP DATABASE @database TO DISK = @path WITH INIT, CHECKSUM;", connection))
                            {
                                // A large database takes as long as it takes.
                                backup.CommandTimeout = 0;
                                backup.Parameters.Add("@database", SqlDbType.NVarChar, 128).Value = database;
                                backup.Parameters.Add("@path", SqlDbType.NVarChar, 4000).Value = path;
                                backup.ExecuteNonQuery();
                            }
                            done++;
                            TrayLog.Line("sauvegarde : " + path);
                            // Pruning runs only once this database's backup has succeeded, so a
                            // failed backup never removes its older copies.
                            RemoveExpired(folder, database);
                        }
                        catch (SqlException ex)
                        {
                            failed.Add(database);
                            TrayLog.Line("sauvegarde échouée pour " + database + " : " + ex.Message);
                        }
                    }

                    // For example, three databases with one failing give BackupPartial with 2 and
                    // that database's name.
                    if (failed.Count > 0) return Loc.F("BackupPartial", done, string.Join(", ", failed));
                    return done == 1 ? Loc.T("BackupOne") : Loc.F("BackupMany", done);
                }
            }
            catch (Exception ex)
            {
                // Reached when the instance, connection, folder or database list cannot be read;
                // the message goes to the log and into the sentence.
                TrayLog.Line("sauvegarde impossible : " + ex.Message);
                return Loc.F("BackupFailed", ex.Message);
            }
        }

        /// <summary>Online databases other than the system ones and snapshots.</summary>
        private static List<string> UserDatabases(SqlConnection connection)
        {
            var names = new List<string>();
            // database_id > 4 skips the four system databases, state = 0 keeps ONLINE ones, and a
            // null source_database_id excludes snapshots.
            using (var command = new SqlCommand(
                       "SELECT name FROM sys.databases WHERE database_id > 4 AND state = 0 AND source_database_id IS NULL ORDER BY name;",
                       connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read()) names.Add(reader.GetString(0));
            }
            return names;
        }

        /// <summary>Older backups of the database beyond the kept ones; a file that cannot go is logged and left.</summary>
        private static void RemoveExpired(string folder, string database)
        {
            // A null folder makes GetFiles throw an ArgumentException, so pruning is skipped with
            // a log line; one failed delete also stops the rest, since the catch sits outside the
            // loop.
            try
            {
                foreach (var file in BackupFiles.Expired(Directory.GetFiles(folder, "*.bak"), database))
                {
                    File.Delete(file);
                    TrayLog.Line("ancienne sauvegarde supprimée : " + file);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                TrayLog.Line("anciennes sauvegardes laissées dans " + folder + " : " + ex.Message);
            }
        }

        private static object Scalar(SqlConnection connection, string sql)
        {
            using (var command = new SqlCommand(sql, connection))
                return command.ExecuteScalar();
        }
    }
}
