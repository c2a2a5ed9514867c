using System;
using System.Text.RegularExpressions;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Recovers the service executable from a raw service image path.
    /// </summary>
    public static class ServiceImagePath
    {
        /// <summary>
        /// Strips the argument string the service manager hands back.
        /// </summary>
        /// <remarks>
        /// The image path may quote the executable and carry a command line after it. Surrounding
        /// quotes are trimmed, then the path is cut right after the first ".exe".
        /// </remarks>
        public static string CleanExecutablePath(string rawImagePath)
        {
            // Empty input returns empty, never null, so callers can compare without a null check.
            if (string.IsNullOrEmpty(rawImagePath)) return string.Empty;

            // Trimming twice handles whitespace outside and inside the quotes, e.g. ` "C:\x.exe"
            // `.
            string trimmed = rawImagePath.Trim().Trim('"').Trim();
            // The first ".exe" wins, so a folder named like "a.exe.d" would cut early.
            Match executable = Regex.Match(trimmed, @"\.exe", RegexOptions.IgnoreCase);
            // Index 0 also means no match, so a path starting with ".exe" is kept whole.
            if (executable.Index > 0)
                trimmed = trimmed.Substring(0, executable.Index + ".exe".Length);
            return trimmed;
        }
    }
}
