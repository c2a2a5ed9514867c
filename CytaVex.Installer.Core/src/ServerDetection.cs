using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// What the setup and the server tray find out about this machine's SQL Server instances and
    /// AI engine, from the names and answers they read. The readers themselves (registry, service
    /// manager, HTTP) are handed in, so the rules here need no Windows host.
    /// </summary>
    public static class ServerDetection
    {
        /// <summary>The registry and service name of the default instance.</summary>
        public const string DefaultInstance = "MSSQLSERVER";

        /// <summary>The port the local AI engine listens on.</summary>
        public const int AiEnginePort = 11434;

        /// <summary>
        /// The Windows service of an instance: MSSQLSERVER for the default one, MSSQL$NAME for a
        /// named one.
        /// </summary>
        public static string ServiceName(string instanceName)
        {
            var name = (instanceName ?? string.Empty).Trim();
            return name.Length == 0 || name.Equals(DefaultInstance, StringComparison.OrdinalIgnoreCase)
                ? DefaultInstance
                : "MSSQL$" + name;
        }

        /// <summary>
        /// The instance part of a data source: "PC1\SQLEXPRESS" gives SQLEXPRESS, "PC1" or
        /// "PC1,1433" the default instance.
        /// </summary>
        public static string InstanceOf(string dataSource)
        {
            var source = StripPort(StripProtocol(dataSource));
            var slash = source.IndexOf('\\');
            var instance = slash < 0 ? string.Empty : source.Substring(slash + 1).Trim();
            return instance.Length == 0 ? DefaultInstance : instance;
        }

        /// <summary>
        /// The machine part of a data source, without protocol, instance or port. The loopback
        /// names ("." and "(local)") become localhost.
        /// </summary>
        public static string HostOf(string dataSource)
        {
            var source = StripPort(StripProtocol(dataSource));
            var slash = source.IndexOf('\\');
            var host = (slash < 0 ? source : source.Substring(0, slash)).Trim();
            return host == "." || host.Equals("(local)", StringComparison.OrdinalIgnoreCase) || host.Length == 0
                ? "localhost"
                : host;
        }

        /// <summary>True when the data source names this machine.</summary>
        public static bool IsLocalServer(string dataSource, string machineName)
        {
            if (string.IsNullOrWhiteSpace(dataSource)) return false;
            var host = HostOf(dataSource);
            return host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || host == "127.0.0.1"
                || host == "::1"
                || host.Equals(machineName ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The instances registered on this machine (name → instance id), each with its data
        /// source, version and service state, the default instance first and the others by name.
        /// </summary>
        public static IReadOnlyList<DetectedSqlInstance> Catalog(string machineName,
            IReadOnlyDictionary<string, string> instanceIds,
            Func<string, string> readVersion,
            Func<string, ServiceState> readState)
        {
            if (instanceIds == null) return new DetectedSqlInstance[0];
            return instanceIds
                .OrderBy(pair => pair.Key.Equals(DefaultInstance, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
                .Select(pair => new DetectedSqlInstance(
                    pair.Key,
                    pair.Value,
                    pair.Key.Equals(DefaultInstance, StringComparison.OrdinalIgnoreCase)
                        ? machineName
                        : machineName + "\\" + pair.Key,
                    readVersion(pair.Value),
                    readState(pair.Key)))
                .ToList();
        }

        /// <summary>
        /// The release a SQL Server version number belongs to, named before the number
        /// ("16.0.1000.6" gives "SQL Server 2022 (16.0.1000.6)"); an unknown major number gives the
        /// bare number back, no number gives null.
        /// </summary>
        public static string ProductName(string version)
        {
            if (string.IsNullOrWhiteSpace(version)) return null;
            return Releases.TryGetValue(version.Split('.')[0], out var release)
                ? $"SQL Server {release} ({version})"
                : version;
        }

        private static readonly Dictionary<string, string> Releases = new Dictionary<string, string>
        {
            { "11", "2012" }, { "12", "2014" }, { "13", "2016" }, { "14", "2017" },
            { "15", "2019" }, { "16", "2022" }, { "17", "2025" },
        };

        /// <summary>The address the application uses for an AI engine on this host.</summary>
        public static string AiEngineUrl(string host) => $"http://{host}:{AiEnginePort}";

        /// <summary>
        /// Asks the engine on the host for its version; null when nothing answers there.
        /// </summary>
        public static async Task<DetectedAiEngine> DetectAiEngineAsync(HttpClient client, string host, CancellationToken cancellation)
        {
            var baseUrl = AiEngineUrl(host);
            try
            {
                using (var response = await client.GetAsync(baseUrl + "/api/version", cancellation).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode) return null;
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return new DetectedAiEngine(baseUrl, ParseVersion(body) ?? "?");
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                return null;
            }
        }

        /// <summary>The "version" of an /api/version answer; null when the answer cannot be read.</summary>
        public static string ParseVersion(string versionJson)
        {
            if (string.IsNullOrWhiteSpace(versionJson)) return null;
            try
            {
                var version = JObject.Parse(versionJson)["version"]?.ToString();
                return string.IsNullOrWhiteSpace(version) ? null : version;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        private static string StripProtocol(string dataSource)
        {
            var source = (dataSource ?? string.Empty).Trim();
            var colon = source.IndexOf(':');
            // "tcp:", "np:" and "lpc:" name the protocol; an IPv6 address has more than one colon.
            return colon > 0 && colon <= 3 && source.IndexOf(':', colon + 1) < 0
                ? source.Substring(colon + 1).Trim()
                : source;
        }

        private static string StripPort(string source)
        {
            var comma = source.IndexOf(',');
            return comma < 0 ? source : source.Substring(0, comma).Trim();
        }
    }
}
