using System;
using System.Collections.Generic;
using System.IO;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The folders an uninstall erases when the user asks for the local data to go: the
    /// application's own folders in the roaming and local profile, and what is left of the
    /// install folder (the settings overlay the setup wrote, which the package does not remove).
    /// </summary>
    public static class LocalDataCleanup
    {
        /// <summary>The folder name the application uses under AppData.</summary>
        public const string AppFolderName = "CytaVex";

        /// <summary>
        /// Only folders below a known base are returned: a missing base is skipped, and an
        /// install folder that is unknown (null), a drive root or one of the profile folders
        /// themselves is left alone.
        /// </summary>
        public static IReadOnlyList<string> Folders(string roaming, string local, string installFolder)
        {
            var folders = new List<string>();
            if (!string.IsNullOrWhiteSpace(roaming)) folders.Add(Path.Combine(roaming, AppFolderName));
            if (!string.IsNullOrWhiteSpace(local)) folders.Add(Path.Combine(local, AppFolderName));

            if (!string.IsNullOrWhiteSpace(installFolder))
            {
                var install = Path.TrimEndingDirectorySeparator(installFolder.Trim());
                var isRoot = string.Equals(Path.GetPathRoot(install), install, StringComparison.OrdinalIgnoreCase)
                    || Path.GetDirectoryName(install) == null;
                var isProfile = SamePath(install, roaming) || SamePath(install, local);
                if (!isRoot && !isProfile && !folders.Exists(f => SamePath(f, install)))
                    folders.Add(install);
            }
            return folders;
        }

        private static bool SamePath(string a, string b) =>
            !string.IsNullOrWhiteSpace(b)
            && string.Equals(Path.TrimEndingDirectorySeparator(a), Path.TrimEndingDirectorySeparator(b.Trim()),
                StringComparison.OrdinalIgnoreCase);
    }
}
