using System.IO;
using Newtonsoft.Json.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Settings that belong to the individual office — and must survive a
    /// reinstall/update — live in appsettings.local.json next to the
    /// installer-managed appsettings.json. The overlay wins key-by-key over
    /// the base file. This class is the single agreed location the custom
    /// actions (AiSettingsSeed, ConnectionStringPreservation) go through.
    /// </summary>
    public static class AppSettingsOverlay
    {
        public const string BaseFileName = "appsettings.json";
        public const string OverlayFileName = "appsettings.local.json";

        public static string BasePathIn(string installFolder) =>
            Path.Combine(installFolder, BaseFileName);

        public static string OverlayPathIn(string installFolder) =>
            Path.Combine(installFolder, OverlayFileName);

        /// <summary>
        /// The effective value: overlay first, installer base file as
        /// fallback.
        /// </summary>
        public static string? Read(string installFolder, string section, string key)
        {
            // Overlay first: a value the office saved outranks whatever the freshly installed base
            // file ships.
            var fromOverlay = ReadFrom(OverlayPathIn(installFolder), section, key);
            if (fromOverlay != null)
                return fromOverlay;
            return ReadFrom(BasePathIn(installFolder), section, key);
        }

        /// <summary>
        /// Writes <paramref name="value"/> to the OVERLAY at
        /// Section:Key, creating the file/section as needed and preserving
        /// every other key already in the overlay. The base file is left
        /// alone because an upgrade replaces appsettings.json wholesale.
        /// </summary>
        public static void Write(string installFolder, string section, string key, string value)
        {
            var overlayPath = OverlayPathIn(installFolder);
            // A malformed existing overlay makes JObject.Parse throw, and nothing is written.
            var root = File.Exists(overlayPath)
                ? JObject.Parse(File.ReadAllText(overlayPath))
                : new JObject();
            // A missing section, or one that holds a non-object value, is replaced by an empty
            // object before the key is set.
            if (!(root[section] is JObject sec))
            {
                sec = new JObject();
                root[section] = sec;
            }
            sec[key] = value;
            // The whole overlay is rewritten, so every other section and key read at the start is
            // kept.
            File.WriteAllText(overlayPath, root.ToString());
        }

        private static string? ReadFrom(string path, string section, string key)
        {
            if (!File.Exists(path))
                return null;
            // A missing section or key yields null through the null-conditional chain rather than
            // throwing.
            var v = JObject.Parse(File.ReadAllText(path))[section]
                        ?[key]?.ToString();
            // An empty string counts as absent, so an empty overlay value falls through to the
            // base file instead of hiding it.
            return string.IsNullOrEmpty(v) ? null : v;
        }
    }
}
