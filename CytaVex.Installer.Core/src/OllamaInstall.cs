using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Where an AI engine install is looked for on disk, and what counts as a complete one.
    /// </summary>
    public static class OllamaInstall
    {
        /// <summary>
        /// The files a complete install holds: the engine and the tray application that starts it.
        /// A bare ollama.exe left behind is not an install.
        /// </summary>
        public static readonly string[] RequiredFiles = { "ollama.exe", "ollama app.exe" };

        /// <summary>
        /// The folders to look in, in order: the one the user chose, the per-user default, then
        /// the two Program Files folders. Empty bases are skipped and each folder comes once.
        /// </summary>
        public static IReadOnlyList<string> CandidateDirectories(string explicitFolder, string localAppData,
            string programFiles, string programFilesX86)
        {
            var candidates = new List<string>();
            void Add(string folder)
            {
                if (string.IsNullOrWhiteSpace(folder)) return;
                folder = folder.Trim();
                if (!candidates.Contains(folder, StringComparer.OrdinalIgnoreCase)) candidates.Add(folder);
            }

            Add(explicitFolder);
            if (!string.IsNullOrWhiteSpace(localAppData)) Add(Path.Combine(localAppData, "Programs", "Ollama"));
            if (!string.IsNullOrWhiteSpace(programFiles)) Add(Path.Combine(programFiles, "Ollama"));
            if (!string.IsNullOrWhiteSpace(programFilesX86)) Add(Path.Combine(programFilesX86, "Ollama"));
            return candidates;
        }

        /// <summary>The first folder that holds every required file; null when none does.</summary>
        public static string FirstCompleteInstall(IEnumerable<string> candidates, Func<string, bool> fileExists) =>
            candidates.FirstOrDefault(folder => RequiredFiles.All(file => fileExists(Path.Combine(folder, file))));
    }
}
