using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading.Tasks;
using CytaVex.Installer.Core;
using Microsoft.Win32;

namespace CytaVex.ServerTray
{
    /// <summary>
    /// What the tray reads off the server at each probe: SQL Server, the AI engine, the realtime
    /// hub, the connected workstations, the last backup, the disk, the update feed and AnyDesk.
    /// Every reader answers within a few seconds and turns a failure into "not answering".
    /// </summary>
    internal static class Probes
    {
        /// <summary>The scheduled task that starts the AI engine with the server.</summary>
        public const string AiTaskName = "CytaVex Ollama";

        /// <summary>The desktop application's setting that names its update feed (an appcast).</summary>
        private const string UpdateSection = "Updates";
        private const string AppcastKey = "AppcastUrl";

        /// <summary>The folder the setup installs CytaVex Desktop to by default.</summary>
        private static readonly string DesktopFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CytaVex Desktop");

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

        public static async Task<ServerSnapshot> TakeAsync()
        {
            var instance = FindLocalInstance();
            var sql = Task.Run(() => ProbeSql(instance));
            var realtime = Task.Run(ProbeRealtimeAsync);
            var disk = Task.Run(ProbeDisk);

            var aiBase = ServerDetection.AiEngineUrl("localhost");
            var versionJson = await GetStringAsync(aiBase + "/api/version");
            var tagsJson = versionJson == null ? null : await GetStringAsync(aiBase + "/api/tags");
            var psJson = versionJson == null ? null : await GetStringAsync(aiBase + "/api/ps");
            var taskPresent = await Task.Run(() => ScheduledTaskPresent(AiTaskName));
            var missing = ServerHealth.MissingModels(tagsJson, ServerHealth.ExpectedModels);
            var version = ServerDetection.ParseVersion(versionJson);
            var ai = new ToolReport(Loc.T("ToolAi"),
                ServerHealth.AiHealth(versionJson != null, missing, taskPresent),
                ServerHealth.AiDetail(versionJson != null, version, missing, taskPresent));

            var (sqlReport, workstations, lastBackup) = await sql;
            return new ServerSnapshot(sqlReport, ai, await realtime, workstations,
                ServerExtras.Backup(lastBackup, DateTime.Now), await disk, ServerExtras.ModelsLabel(psJson));
        }

        /// <summary>
        /// The local instance CytaVex uses: the one the desktop connection string names when it is
        /// registered here, else the first registered (the default instance first). Null when
        /// there is no local instance.
        /// </summary>
        public static string FindLocalInstance()
        {
            var names = ServerDetection.Catalog(Environment.MachineName, ReadInstanceIds(), _ => null, _ => ServiceState.Unknown)
                .Select(i => i.InstanceName).ToList();
            if (names.Count == 0) return null;
            var configured = DesktopConnectionString();
            if (configured != null)
            {
                var source = new SqlConnectionStringBuilder(configured).DataSource;
                var named = ServerDetection.InstanceOf(source);
                if (ServerDetection.IsLocalServer(source, Environment.MachineName)
                    && names.Contains(named, StringComparer.OrdinalIgnoreCase))
                    return names.First(n => n.Equals(named, StringComparison.OrdinalIgnoreCase));
            }
            return names[0];
        }

        /// <summary>
        /// The connection the tray uses on the local instance: the desktop application's account
        /// when its connection string points here, else the signed-in Windows account.
        /// </summary>
        public static string ConnectionString(string instance)
        {
            var dataSource = ServerDetection.ServiceName(instance) == ServerDetection.DefaultInstance ? "." : ".\\" + instance;
            var configured = DesktopConnectionString();
            var builder = configured != null
                          && ServerDetection.IsLocalServer(new SqlConnectionStringBuilder(configured).DataSource, Environment.MachineName)
                ? new SqlConnectionStringBuilder(configured)
                : new SqlConnectionStringBuilder { IntegratedSecurity = true, TrustServerCertificate = true };
            builder.DataSource = dataSource;
            builder.InitialCatalog = "master";
            builder.ConnectTimeout = 3;
            // Not "CytaVex": the workstation count only counts the desktop application's sessions.
            builder.ApplicationName = "CytaVex.ServerTray";
            return builder.ConnectionString;
        }

        /// <summary>The installed CytaVex Desktop version, from its program file; null when it is not installed here.</summary>
        public static string ReadInstalledDesktopVersion()
        {
            try
            {
                var exe = Path.Combine(DesktopFolder, "CytaVex.exe");
                return File.Exists(exe) ? FileVersionInfo.GetVersionInfo(exe).ProductVersion : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The newest release the desktop application's update feed offers; null when no feed is
        /// set or it cannot be read.
        /// </summary>
        public static async Task<DesktopRelease> LatestReleaseAsync()
        {
            string feed;
            try { feed = AppSettingsOverlay.Read(DesktopFolder, UpdateSection, AppcastKey); }
            catch (Exception) { feed = null; }
            return feed == null ? null : ServerExtras.LatestRelease(await GetStringAsync(feed));
        }

        /// <summary>The AnyDesk program, in either Program Files folder; null when it is not installed.</summary>
        public static string FindAnyDesk()
        {
            foreach (var root in new[]
                     {
                         Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                         Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                     })
            {
                if (string.IsNullOrEmpty(root)) continue;
                var exe = Path.Combine(root, "AnyDesk", "AnyDesk.exe");
                if (File.Exists(exe)) return exe;
            }
            return null;
        }

        /// <summary>The ID AnyDesk gives out for this machine; null while it has none to give.</summary>
        public static string ReadAnyDeskId(string anyDesk)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(anyDesk, "--get-id")
                       {
                           UseShellExecute = false,
                           RedirectStandardOutput = true,
                           CreateNoWindow = true
                       }))
                {
                    if (process == null) return null;
                    var output = process.StandardOutput.ReadToEndAsync();
                    if (!process.WaitForExit(15000)) return null;
                    return ServerExtras.AnyDeskId(output.Result);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static (ToolReport report, int? workstations, DateTime? lastBackup) ProbeSql(string instance)
        {
            if (instance == null)
                return (new ToolReport(Loc.T("ToolSql"), ToolHealth.Down, Loc.T("ToolSqlNoInstance")), null, null);

            var state = ReadServiceState(ServerDetection.ServiceName(instance));
            var answered = false;
            int? workstations = null;
            DateTime? lastBackup = null;
            try
            {
                using (var connection = new SqlConnection(ConnectionString(instance)))
                {
                    connection.Open();
                    using (var select = new SqlCommand("SELECT 1;", connection) { CommandTimeout = 3 })
                        answered = Convert.ToInt32(select.ExecuteScalar()) == 1;
                    using (var count = new SqlCommand(ConnectedWorkstations.CountSql, connection) { CommandTimeout = 3 })
                        workstations = Convert.ToInt32(count.ExecuteScalar());
                    using (var backup = new SqlCommand(
                               "SELECT MAX(backup_finish_date) FROM msdb.dbo.backupset " +
                               "WHERE type = 'D' AND database_name NOT IN (N'master', N'model', N'msdb');", connection) { CommandTimeout = 3 })
                    {
                        lastBackup = backup.ExecuteScalar() is DateTime at ? at : null;
                    }
                }
            }
            catch (Exception)
            {
                // What was read before the failure is kept; the rest stays unknown.
            }

            var name = Loc.F("ToolSqlNamed", instance);
            return (new ToolReport(name, ServerHealth.SqlHealth(state, answered), ServerHealth.SqlDetail(state, answered)),
                workstations, lastBackup);
        }

        private static async Task<ToolReport> ProbeRealtimeAsync()
        {
            ServiceState state;
            try
            {
                using (var controller = new ServiceController(RealtimeHub.ServiceName))
                    state = controller.Status == ServiceControllerStatus.Running ? ServiceState.Running : ServiceState.Stopped;
            }
            catch (InvalidOperationException)
            {
                // Not installed on this machine: no line, no verdict.
                return null;
            }
            var answered = await GetStringAsync(RealtimeHub.HealthUrl("localhost")) != null;
            return new ToolReport(Loc.T("ToolRealtime"), ServerHealth.RealtimeHealth(state, answered),
                ServerHealth.RealtimeDetail(state, answered));
        }

        private static ToolReport ProbeDisk()
        {
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
                return ServerExtras.Disk(drive.Name.TrimEnd('\\'), drive.AvailableFreeSpace, drive.TotalSize);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static ServiceState ReadServiceState(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                    return controller.Status == ServiceControllerStatus.Running ? ServiceState.Running : ServiceState.Stopped;
            }
            catch (Exception)
            {
                return ServiceState.Unknown;
            }
        }

        private static bool ScheduledTaskPresent(string taskName)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("schtasks.exe", "/Query /TN \"" + taskName + "\"")
                       {
                           UseShellExecute = false,
                           CreateNoWindow = true,
                           RedirectStandardOutput = true,
                           RedirectStandardError = true
                       }))
                {
                    if (process == null) return false;
                    process.StandardOutput.ReadToEnd();
                    return process.WaitForExit(5000) && process.ExitCode == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Instance name → instance id, as SQL Server registers them on this machine.</summary>
        private static IReadOnlyDictionary<string, string> ReadInstanceIds()
        {
            var ids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var key = hive.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false))
                    {
                        if (key == null) continue;
                        foreach (var name in key.GetValueNames())
                            if (!ids.ContainsKey(name))
                                ids[name] = key.GetValue(name)?.ToString() ?? string.Empty;
                    }
                }
                catch (Exception)
                {
                }
            }
            return ids;
        }

        private static string DesktopConnectionString()
        {
            try
            {
                return ConnectionStringPreservation.Read(DesktopFolder);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<string> GetStringAsync(string url)
        {
            try
            {
                using (var response = await Http.GetAsync(url).ConfigureAwait(false))
                    return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>One probe's findings, each tool with its verdict, and the verdict over all of them.</summary>
    internal sealed class ServerSnapshot
    {
        public ServerSnapshot(ToolReport sql, ToolReport ai, ToolReport realtime, int? workstations,
            ToolReport backup, ToolReport disk, string modelsLabel)
        {
            Sql = sql;
            Ai = ai;
            Realtime = realtime;
            Workstations = workstations;
            Backup = backup;
            Disk = disk;
            ModelsLabel = modelsLabel;
            Tools = new[] { sql, ai, realtime, backup, disk }.Where(t => t != null).ToList();
            Overall = ServerHealth.Overall(Tools.Select(t => t.Health));
        }

        public ToolReport Sql { get; }
        public ToolReport Ai { get; }

        /// <summary>Null when the realtime hub is not installed on this machine.</summary>
        public ToolReport Realtime { get; }

        /// <summary>Null when the count could not be read.</summary>
        public int? Workstations { get; }

        public ToolReport Backup { get; }
        public ToolReport Disk { get; }
        public string ModelsLabel { get; }
        public IReadOnlyList<ToolReport> Tools { get; }
        public ToolHealth Overall { get; }
    }
}
