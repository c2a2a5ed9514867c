using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The server tray's lines beside the three managed tools: the available update, the age of
    /// the last backup, the free disk, the AI models in memory, and the support code.
    /// </summary>
    public static class ServerExtras
    {
        /// <summary>A backup older than this many days makes the backup line Degraded.</summary>
        public const int BackupMaxAgeDays = 1;

        /// <summary>Below this share of free space the disk line is Degraded.</summary>
        public const double DiskMinFreeShare = 0.10;

        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        /// <summary>
        /// The update line, only when the feed offers a newer version than the one installed; null
        /// when either version is unknown or unreadable.
        /// </summary>
        public static string UpdateLabel(string installedVersion, string latestVersion)
        {
            var installed = ParseVersion(installedVersion);
            var latest = ParseVersion(latestVersion);
            if (installed == null || latest == null || latest <= installed) return null;
            return Loc.F("UpdateAvailable", latestVersion.Trim().TrimStart('v', 'V'));
        }

        /// <summary>Bytes in gigabytes with one decimal, in the spoken language ("1,5 Go", "1.5 GB").</summary>
        public static string GigabytesLabel(long bytes) =>
            Loc.F("Gigabytes", Math.Round(bytes / (1024.0 * 1024 * 1024), 1).ToString("0.0", Loc.Culture));

        /// <summary>
        /// The backup line: none, today, yesterday or N days ago, counted in calendar days. Ok up
        /// to yesterday, as the nightly backup runs before the day starts; Degraded when older or
        /// when there is none.
        /// </summary>
        public static ToolReport Backup(DateTime? lastBackup, DateTime now)
        {
            var name = Loc.T("ToolBackup");
            if (lastBackup == null) return new ToolReport(name, ToolHealth.Degraded, Loc.T("BackupNone"));
            var days = (now.Date - lastBackup.Value.Date).Days;
            var detail = days <= 0 ? Loc.T("BackupToday")
                : days == 1 ? Loc.T("BackupYesterday")
                : Loc.F("BackupDaysAgo", days);
            return new ToolReport(name, days <= BackupMaxAgeDays ? ToolHealth.Ok : ToolHealth.Degraded, detail);
        }

        /// <summary>The disk line: the drive and its free space, Degraded below a tenth free.</summary>
        public static ToolReport Disk(string drive, long freeBytes, long totalBytes)
        {
            var health = totalBytes > 0 && freeBytes < totalBytes * DiskMinFreeShare ? ToolHealth.Degraded : ToolHealth.Ok;
            return new ToolReport(Loc.T("ToolDisk"), health, Loc.F("DiskFree", drive, GigabytesLabel(freeBytes)));
        }

        /// <summary>
        /// The models the engine holds in memory, from its /api/ps answer; null when the answer
        /// cannot be read.
        /// </summary>
        public static string ModelsLabel(string psJson)
        {
            if (string.IsNullOrWhiteSpace(psJson)) return null;
            try
            {
                if (!(JObject.Parse(psJson)["models"] is JArray models)) return null;
                var names = models.Select(m => m["name"]?.ToString()).Where(n => !string.IsNullOrEmpty(n)).ToList();
                return names.Count == 0 ? Loc.T("ModelsNoneLoaded") : Loc.F("ModelsLoaded", string.Join(", ", names));
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The newest item of the update feed (an appcast: items with an enclosure carrying
        /// sparkle:version and url); null when the feed cannot be read or offers nothing.
        /// </summary>
        public static DesktopRelease LatestRelease(string appcastXml)
        {
            if (string.IsNullOrWhiteSpace(appcastXml)) return null;
            try
            {
                return XDocument.Parse(appcastXml).Descendants("item")
                    .Select(item => new { item, enclosure = item.Element("enclosure") })
                    .Select(x => new
                    {
                        version = (string)x.enclosure?.Attribute(Sparkle + "version") ?? (string)x.item.Element(Sparkle + "version"),
                        url = (string)x.item.Element("link") ?? (string)x.enclosure?.Attribute("url"),
                    })
                    .Where(r => ParseVersion(r.version) != null && !string.IsNullOrWhiteSpace(r.url))
                    .OrderByDescending(r => ParseVersion(r.version))
                    .Select(r => new DesktopRelease(r.version.Trim(), r.url.Trim()))
                    .FirstOrDefault();
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>The remote-support ID in what AnyDesk printed: its first run of 9 or more digits; null when it has none yet.</summary>
        public static string AnyDeskId(string output)
        {
            var match = Regex.Match(output ?? string.Empty, @"\d{9,}");
            return match.Success ? match.Value : null;
        }

        /// <summary>"v1.4.2-beta" reads as 1.4.2; null when there is no version number.</summary>
        private static Version ParseVersion(string text)
        {
            var match = Regex.Match((text ?? string.Empty).Trim(), @"^[vV]?(\d+(?:\.\d+){0,3})");
            if (!match.Success) return null;
            var digits = match.Groups[1].Value;
            return Version.TryParse(digits.Contains('.') ? digits : digits + ".0", out var version) ? version : null;
        }
    }
}
