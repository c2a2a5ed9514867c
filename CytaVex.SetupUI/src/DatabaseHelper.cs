/*
 * Gathers what the setup screens need about SQL Server and Ollama, and turns the operator's
 * choices into connection strings. Local instances, instance ids, versions and the Ollama
 * uninstall entry come from the registry, and network instances come from SqlDataSourceEnumerator
 * on a worker thread. Most of these probes swallow errors and return an empty list, null or
 * Unknown instead of throwing. EnsureLogin provisions a login through sa on master,
 * TestConnectionAsync checks a string against master, and WriteConnectionString stores it once the
 * installed config file exists. No state is shared between calls apart from constants.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using Microsoft.Data.Sql;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Installer.Core;
using Microsoft.Win32;

namespace CytaVex.SetupUI
{
    public static class DatabaseHelper
    {
        /// <summary>Database created on the target server.</summary>
        public const string DatabaseName = "CytaVexDb";

        /// <summary>
        /// EnsureLogin makes at most five attempts with a two-second pause between them. A server
        /// that keeps failing therefore costs four pauses (8 s), plus each attempt's connect or
        /// command time, before the last error is returned.
        /// </summary>
        private const int EnsureLoginAttempts = 5;
        private const int EnsureLoginRetryDelayMs = 2000;

        /// <summary>
        /// Builds data-source names for instances in a single registry view. The default instance
        /// MSSQLSERVER maps to the bare machine name, so on machine PC1 a named instance SQLEXPRESS
        /// becomes PC1\SQLEXPRESS. When the SQL Server key is absent, the list comes back empty.
        /// </summary>
        public static List<string> GetLocalInstances()
        {
            var results = new List<string>();
            var machine = Environment.MachineName;
            // On a 64-bit OS the 64-bit view is opened explicitly, so a 32-bit process reads the
            // native key rather than WOW6432Node.
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", writable: false))
            {
                if (key == null) return results;
                foreach (var instanceName in key.GetValueNames())
                {
                    results.Add(instanceName == "MSSQLSERVER"
                        ? machine
                        : $"{machine}\\{instanceName}");
                }
            }

            return results;
        }

        /// <summary>
        /// Instance name → instance id (`MSSQL14.SQLEXPRESS2019`), from both registry
        /// views — a 64-bit installer sees the WOW6432Node instances as well.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ReadInstanceIds()
        {
            // Keys compare case-insensitively, and a name already added is not overwritten, so the
            // 64-bit view's id wins when both views list the same instance.
            var instances = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                // A failure in one view is ignored, so the other view can still contribute.
                try
                {
                    using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var key = hive.OpenSubKey(
                        @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", writable: false))
                    {
                        if (key == null) continue;
                        foreach (var name in key.GetValueNames())
                            if (!instances.ContainsKey(name))
                                instances[name] = key.GetValue(name)?.ToString() ?? string.Empty;
                    }
                }
                catch
                {
                }
            }
            return instances;
        }

        /// <summary>Short version of an instance (`14.0.3456.2`) — null when unknown.</summary>
        public static string? ReadInstanceVersion(string instanceId)
        {
            // An empty id would point the lookup at the bare SQL Server key, so it returns null
            // straight away.
            if (string.IsNullOrEmpty(instanceId)) return null;
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var key = hive.OpenSubKey(
                        $@"SOFTWARE\Microsoft\Microsoft SQL Server\{instanceId}\MSSQLServer\CurrentVersion", writable: false))
                    {
                        // The first view with a non-empty CurrentVersion wins. A missing key or
                        // value falls through to the next view and finally to null.
                        var version = key?.GetValue("CurrentVersion")?.ToString();
                        if (!string.IsNullOrEmpty(version)) return version;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Any failure to open or query the service, including a service that does not exist, is
        /// reported as Unknown.
        /// </summary>
        public static ServiceState ReadServiceState(string? instanceName)
        {
            try
            {
                // The service name comes from ServerDetection.ServiceName. Any status other than
                // Running, such as StartPending or Paused, is reported as Stopped.
                using (var controller = new ServiceController(ServerDetection.ServiceName(instanceName)))
                    return controller.Status == ServiceControllerStatus.Running
                        ? ServiceState.Running
                        : ServiceState.Stopped;
            }
            catch
            {
                return ServiceState.Unknown;
            }
        }

        /// <summary>Installed Ollama version; "?" when it is present without a registered version, null when absent.</summary>
        public static string? ReadOllamaInstalledVersion()
        {
            // The current user's hive is checked first, then both machine views. The first
            // Uninstall key found decides the answer, giving "?" when its DisplayVersion is
            // missing.
            foreach (var (hive, view) in new[]
            {
                (RegistryHive.CurrentUser, RegistryView.Default),
                (RegistryHive.LocalMachine, RegistryView.Registry64),
                (RegistryHive.LocalMachine, RegistryView.Registry32),
            })
            {
                // A registry error for one hive is skipped so the next candidate is still tried.
                try
                {
                    using (var root = RegistryKey.OpenBaseKey(hive, view))
                    using (var key = root.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Ollama", writable: false))
                    {
                        if (key == null) continue;
                        return key.GetValue("DisplayVersion")?.ToString() ?? "?";
                    }
                }
                catch
                {
                }
            }
            // This fallback runs only when no Uninstall key was found. If OllamaInstall returns a
            // folder from the candidate directories, checked with File.Exists, the version is
            // unknown and "?" is returned; otherwise the result is null.
            var folder = OllamaInstall.FirstCompleteInstall(
            OllamaInstall.CandidateDirectories(
                explicitFolder: null,
                localAppData: Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                programFiles: Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                programFilesX86: Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)),
            File.Exists);
            return folder != null ? "?" : null;
        }

        public static Task<List<string>> GetNetworkInstancesAsync()
        {
            // Enumeration blocks, so it runs on the thread pool. The task completes with a list in
            // every case, and any rows gathered before an exception are kept.
            return Task.Run(() =>
            {
                var results = new List<string>();
                try
                {
                    var table = SqlDataSourceEnumerator.Instance.GetDataSources();
                    foreach (DataRow row in table.Rows)
                    {
                        var instance = row["InstanceName"]?.ToString();
                        var server = row["ServerName"]?.ToString();
                        // A blank InstanceName means a default instance, reached by server name
                        // alone. For example, ServerName DB1 with InstanceName SQL2 gives
                        // DB1\SQL2, and DB1 with no instance gives DB1.
                        results.Add(string.IsNullOrEmpty(instance) ? server : $"{server}\\{instance}");
                    }
                }
                catch
                {
                    // Service disabled or denied — the operator can type it instead.
                }
                return results;
            });
        }

        /// <summary>
        /// Builds a connection string that targets CytaVexDb with the server certificate trusted.
        /// With Windows authentication, login and password are ignored; otherwise they become
        /// UserID and Password.
        /// </summary>
        public static string BuildConnectionString(string server, bool windowsAuth, string login, string password)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = DatabaseName,
                TrustServerCertificate = true,
            };

            if (windowsAuth)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = login;
                builder.Password = password;
            }

            return builder.ConnectionString;
        }

        /// <summary>True for Azure SQL endpoints (host or full DataSource token).</summary>
        public static bool IsAzureHost(string? host)
            => (host ?? string.Empty).Trim().TrimEnd('.')
                .EndsWith(".database.windows.net", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Build a SQL connection string for a remote server (Azure or on-premises).
        /// Forces Encrypt=true; Azure hosts always validate the real certificate
        /// regardless of the caller flag, other hosts honour trustCert so a
        /// self-signed default still works.
        /// </summary>
        public static string BuildRemoteConnectionString(
            string host, int port, string database, string login, string password, bool trustCert)
        {
            // Normalises pasted input, because the port is supplied separately. A leading "tcp:"
            // and any ",port" suffix are removed, so " tcp:sqlhost,1433 " becomes "sqlhost" before
            // being rebuilt as tcp:sqlhost,<port>.
            host = (host ?? string.Empty).Trim();
            if (host.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)) host = host.Substring(4);
            host = host.Split(',')[0].Trim();

            // A blank database name falls back to CytaVexDb. A 30 s connect timeout with up to 3
            // reconnect retries 10 s apart gives remote servers far more time than the 5 s
            // EnsureLogin allows.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = $"tcp:{host},{port}",
                InitialCatalog = string.IsNullOrWhiteSpace(database) ? DatabaseName : database.Trim(),
                UserID = login,
                Password = password,
                Encrypt = true,
                TrustServerCertificate = trustCert && !IsAzureHost(host),
                ConnectTimeout = 30,
                ConnectRetryCount = 3,
                ConnectRetryInterval = 10,
            };
            return builder.ConnectionString;
        }

        /// <summary>
        /// Turns a connection failure into a localized message. The SqlException may be the
        /// exception itself or its direct inner exception. Recognised numbers map to Loc texts, and
        /// unreachable-server numbers pick the Azure wording when azure is true.
        /// </summary>
        public static string ExplainConnectionError(Exception exception, bool azure)
        {
            if (!(exception is SqlException sql))
                sql = exception.InnerException as SqlException;

            // When no SqlException was found, sql?.Number is null and no case matches. Unlisted
            // numbers and non-SQL errors fall through to the raw exception message.
            switch (sql?.Number)
            {
                case 18456:   // Login failed
                    return Loc.T("ErrAuth");
                case 40615:   // Azure firewall blocked our IP
                    return Loc.T("ErrAzureFirewall");
                case 40613:   // Azure database in the middle of waking up
                    return Loc.T("ErrAzureWaking");
                case 53:      // server or instance not reachable (-2 = timeout)
                case 40:
                case 26:
                case 10060:
                case 10061:
                case 11001:
                case -2:
                    return azure
                        ? Loc.T("ErrUnreachableAzure")
                        : Loc.T("ErrUnreachable");
            }

            return exception.Message;
        }

        /// <summary>
        /// Connect to master as sa with the given password and make sure the given login
        /// exists with that password, is enabled and is a sysadmin. The connection stays in
        /// master because the database does not exist yet. Returns null on success, or the last error.
        /// </summary>
        public static Exception? EnsureLogin(string dataSource, string login, string password, Action<string>? log)
        {
            // Connects as sa with the supplied password on master, because the target database may
            // not exist yet. The 5 s connect timeout keeps retries short, and with pooling off
            // each attempt opens a fresh connection.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = dataSource,
                InitialCatalog = "master",
                UserID = "sa",
                Password = password,
                TrustServerCertificate = true,
                ConnectTimeout = 5,
                Pooling = false,
            };

            // Login and password enter the batch only as parameters. QUOTENAME brackets the login
            // and quotes the password before the dynamic CREATE or ALTER LOGIN runs, since those
            // statements take no variables. An existing login has its password reset; then the
            // login is enabled and added to sysadmin.
            const string statement = @"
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

            Exception? lastError = null;
            // Each attempt builds a new connection and command, and success returns null at once.
            // A failure is logged through the optional callback and followed by a pause, except
            // after the final attempt.
            for (var attempt = 1; attempt <= EnsureLoginAttempts; attempt++)
            {
                try
                {
                    using (var connection = new SqlConnection(builder.ConnectionString))
                    using (var command = new SqlCommand(statement, connection))
                    {
                        command.CommandTimeout = 30;
                        // Both parameters are typed nvarchar(128), the length of a login name.
                        command.Parameters.Add("@login", System.Data.SqlDbType.NVarChar, 128).Value = login;
                        command.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 128).Value = password;
                        connection.Open();
                        command.ExecuteNonQuery();
                    }
                    return null;   // provisioned
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    log?.Invoke($"SQL login attempt {attempt}/{EnsureLoginAttempts} failed: {ex.Message}");
                    if (attempt < EnsureLoginAttempts) Thread.Sleep(EnsureLoginRetryDelayMs);
                }
            }
            // When every attempt fails, the last exception is returned rather than thrown, so
            // callers must test for non-null.
            return lastError;
        }

        /// <summary>
        /// Open a connection to master with the server and credentials of the given
        /// connection string.
        /// </summary>
        public static async Task TestConnectionAsync(string connectionString)
        {
            // Only the database is swapped for master, so the test can succeed before the target
            // database exists. Any failure from OpenAsync propagates to the caller as an
            // exception.
            var builder = new SqlConnectionStringBuilder(connectionString)
            {
                InitialCatalog = "master",
            };

            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                await connection.OpenAsync().ConfigureAwait(false);
            }
        }

        /// <summary>Write the connection string into the installed configuration; the config file must exist.</summary>
        public static void WriteConnectionString(string installFolder, string connectionString)
        {
            // Existence is checked at AppSettingsOverlay's base path. A missing file throws
            // FileNotFoundException carrying that path, before ConnectionStringPreservation writes
            // anything.
            var path = AppSettingsOverlay.BasePathIn(installFolder);
            if (!File.Exists(path))
                throw new FileNotFoundException("Config file not found after install.", path);

            ConnectionStringPreservation.Write(installFolder, connectionString);
        }
    }
}
