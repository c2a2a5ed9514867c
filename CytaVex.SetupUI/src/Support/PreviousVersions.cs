using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CytaVex.SetupUI.Support
{
    /// <summary>
    /// Finds earlier installer bundles that are still registered for uninstall
    /// (current user first, then the machine) and removes them quietly.
    /// </summary>
    internal static class PreviousVersions
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>The previous bundle's quiet uninstall command, if it is still registered.</summary>
        public static string? StillRegistered(string bundleId)
        {
            if (string.IsNullOrEmpty(bundleId)) return null;
            // The per-user registration is preferred over the per-machine one.
            return Command(Registry.CurrentUser, bundleId)
                ?? Command(Registry.LocalMachine, bundleId);
        }

        private static string? Command(RegistryKey hive, string bundleId)
        {
            try
            {
                using (var key = hive.OpenSubKey(UninstallKey + bundleId))
                {
                    if (key == null) return null;

                    // Without the cached engine (BundleCachePath) there is nothing to run.
                    if (string.IsNullOrEmpty(key.GetValue("BundleCachePath") as string)) return null;

                    var command = key.GetValue("QuietUninstallString") as string;
                    return string.IsNullOrWhiteSpace(command) ? null : command;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Best-effort: starts each quiet uninstall command without waiting for it;
        /// failures are ignored.
        /// </summary>
        public static void RemoveInTheBackground(IEnumerable<string>? commands)
        {
            if (commands == null) return;
            foreach (var command in commands)
            {
                try
                {
                    Split(command, out var executable, out var arguments);
                    // Commands that cannot be split, such as an unclosed quote, are skipped.
                    if (executable == null) continue;
                    // Started without a shell and not awaited; /norestart keeps an old bundle from
                    // rebooting the machine mid-setup.
                    Process.Start(new ProcessStartInfo(executable, arguments + " /norestart")
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Splits a registered quiet command ("engine.exe" /Uninstall /quiet) into its executable
        /// and arguments so the old bundle can be started without a shell.
        /// </summary>
        internal static void Split(string? command, out string? executable, out string arguments)
        {
            executable = null;
            arguments = string.Empty;
            if (string.IsNullOrWhiteSpace(command)) return;

            command = command!.Trim();
            // An unquoted command is split at its first space, so an unquoted path containing
            // spaces splits in the wrong place.
            if (command[0] != '"')
            {
                var space = command.IndexOf(' ');
                executable = space < 0 ? command : command.Substring(0, space);
                arguments = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
                return;
            }

            var closing = command.IndexOf('"', 1);
            // An opening quote without a closing one yields no executable.
            if (closing < 0) return;
            executable = command.Substring(1, closing - 1);
            arguments = command.Substring(closing + 1).Trim();
        }
    }
}
