using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// How the server's database backups are named and how many are kept: one file per database
    /// and run, named after the database and the moment, and the newest few of each database kept.
    /// </summary>
    public static class BackupFiles
    {
        /// <summary>Backups kept per database; older ones are removed after a new one is written.</summary>
        public const int Keep = 7;

        private const string StampFormat = "yyyy-MM-dd_HHmmss";

        /// <summary>"CytaVexDb_2026-12-13_180501.bak"; characters a file name cannot hold become "_".</summary>
        public static string FileName(string database, DateTime at) =>
            SafeName(database) + "_" + at.ToString(StampFormat, CultureInfo.InvariantCulture) + ".bak";

        /// <summary>
        /// The backups of this database beyond the newest <paramref name="keep"/>, oldest last.
        /// Only names this class writes for this very database count: another database's files,
        /// even one whose name starts the same, and files named otherwise are never returned.
        /// </summary>
        public static IReadOnlyList<string> Expired(IEnumerable<string> fileNames, string database, int keep = Keep)
        {
            var pattern = new Regex("^" + Regex.Escape(SafeName(database)) + @"_(\d{4}-\d{2}-\d{2}_\d{6})\.bak$",
                RegexOptions.IgnoreCase);
            return fileNames
                .Select(path => new { path, match = pattern.Match(Path.GetFileName(path)) })
                .Where(x => x.match.Success)
                .Select(x => new { x.path, at = Stamp(x.match.Groups[1].Value) })
                .Where(x => x.at != null)
                .OrderByDescending(x => x.at)
                .Skip(Math.Max(keep, 1))
                .Select(x => x.path)
                .ToList();
        }

        private static DateTime? Stamp(string text) =>
            DateTime.TryParseExact(text, StampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var at)
                ? at
                : null;

        private static string SafeName(string database)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((database ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
