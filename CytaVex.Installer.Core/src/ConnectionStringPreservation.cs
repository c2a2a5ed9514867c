using Newtonsoft.Json.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Connection strings survive a reinstall/update by living in
    /// appsettings.local.json (the overlay) instead of
    /// appsettings.json: the installer overwrites the base file on upgrade
    /// but the overlay wins key-by-key.
    /// </summary>
    public static class ConnectionStringPreservation
    {
        /// <summary>
        /// Private, unlike AiSettingsSeed, so callers reach ConnectionStrings:Default only through
        /// Read and Write.
        /// </summary>
        private const string Section = "ConnectionStrings";
        private const string Key = "Default";

        public static string? Read(string installFolder)
        {
            return AppSettingsOverlay.Read(installFolder, Section, Key);
        }

        /// <summary>
        /// Stores the string in the overlay; appsettings.json is never touched, so an upgrade
        /// cannot drop the office's database connection.
        /// </summary>
        public static void Write(string installFolder, string connectionString)
        {
            AppSettingsOverlay.Write(installFolder, Section, Key, connectionString);
        }
    }
}
