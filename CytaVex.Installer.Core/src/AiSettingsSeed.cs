/// <summary>
/// Read/write of the file-based AI settings. Backed by AppSettingsOverlay
/// since Ai:LocalBaseUrl lives in the overlay now.
/// </summary>
namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Section and Key are public so other code can address the same Ai:LocalBaseUrl entry without
    /// repeating the literal names.
    /// </summary>
    public static class AiSettingsSeed
    {
        public const string Section = "Ai";
        public const string Key = "LocalBaseUrl";

        public static string? Read(string installFolder)
        {
            return AppSettingsOverlay.Read(installFolder, Section, Key);
        }

        /// <summary>
        /// Writes only the overlay, so the value survives an upgrade that replaces
        /// appsettings.json.
        /// </summary>
        public static void Write(string installFolder, string baseUrl)
        {
            AppSettingsOverlay.Write(installFolder, Section, Key, baseUrl);
        }
    }
}
