using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The rules around the AI engine setup the installer downloads itself: reading the release
    /// answer, telling a real download from an error page, and the silent setup's arguments.
    /// </summary>
    public static class OllamaDownload
    {
        /// <summary>The Windows setup asset of a release.</summary>
        public const string SetupAssetName = "OllamaSetup.exe";

        /// <summary>
        /// The engine setup weighs far more than this; anything smaller is an error page or a cut
        /// download.
        /// </summary>
        public const long MinimumSetupBytes = 100L * 1024 * 1024;

        /// <summary>
        /// The release from a "latest release" answer: its tag and its OllamaSetup.exe asset. Null
        /// when the answer cannot be read or holds no such asset.
        /// </summary>
        public static OllamaRelease Parse(string releaseJson)
        {
            if (string.IsNullOrWhiteSpace(releaseJson)) return null;
            try
            {
                var release = JObject.Parse(releaseJson);
                var asset = (release["assets"] as JArray)?
                    .OfType<JObject>()
                    .FirstOrDefault(a => string.Equals((string)a["name"], SetupAssetName, StringComparison.OrdinalIgnoreCase));
                var url = (string)asset?["browser_download_url"];
                if (string.IsNullOrEmpty(url)) return null;
                var version = ((string)release["tag_name"] ?? string.Empty).Trim().TrimStart('v', 'V');
                return new OllamaRelease(version, url, (long?)asset["size"] ?? 0);
            }
            catch (Exception ex) when (ex is Newtonsoft.Json.JsonException || ex is FormatException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>The release's size for the Options page; null when there is no release or no size.</summary>
        public static string SizeLabel(OllamaRelease release) =>
            release == null || release.SizeBytes <= 0 ? null : ServerExtras.GigabytesLabel(release.SizeBytes);

        /// <summary>True when the downloaded byte count can be the engine setup.</summary>
        public static bool LooksLikeTheEngine(long receivedBytes) => receivedBytes >= MinimumSetupBytes;

        /// <summary>
        /// The silent setup's command line; the folder goes in /DIR, quoted, and only when one is
        /// given (the setup's own default otherwise).
        /// </summary>
        public static string InstallArguments(string folder)
        {
            var arguments = "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
            var dir = (folder ?? string.Empty).Trim().TrimEnd('\\');
            return dir.Length == 0 ? arguments : arguments + " /DIR=\"" + dir + "\"";
        }
    }
}
