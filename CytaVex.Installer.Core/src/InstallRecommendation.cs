using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// What the Options page starts with, from what detection found on this machine. The user can
    /// change every choice; this only picks the likely one.
    /// </summary>
    public sealed class InstallRecommendation
    {
        private InstallRecommendation(bool installLocalSql, bool useExistingSql, string preselectedServer, bool configureAiEngine)
        {
            InstallLocalSql = installLocalSql;
            UseExistingSql = useExistingSql;
            PreselectedServer = preselectedServer;
            ConfigureAiEngine = configureAiEngine;
        }

        /// <summary>Install a new SQL Server Express instance here.</summary>
        public bool InstallLocalSql { get; }

        /// <summary>Connect to a server that already exists, here or on the network.</summary>
        public bool UseExistingSql { get; }

        /// <summary>The local instance to select on the server page; null when none stands out.</summary>
        public string PreselectedServer { get; }

        /// <summary>Install the local AI engine, or configure the one already here.</summary>
        public bool ConfigureAiEngine { get; }

        /// <summary>
        /// Without the local SQL option (no SQL Server build for this machine) only an existing
        /// server can be used, and only an AI engine already here is kept configured. Otherwise an
        /// instance already on this machine is used rather than a second one installed: the one
        /// named like ours first, else a running one, else the first found. With no instance, SQL
        /// Server Express is installed. The AI engine is always offered on a machine that can be
        /// the server.
        /// </summary>
        public static InstallRecommendation Decide(bool hasLocalSqlOption, IReadOnlyList<DetectedSqlInstance> instances,
            bool aiEngineFound, string preferredInstanceName)
        {
            instances = instances ?? new DetectedSqlInstance[0];
            if (!hasLocalSqlOption)
                return new InstallRecommendation(false, true, null, aiEngineFound);

            if (instances.Count == 0)
                return new InstallRecommendation(true, false, null, true);

            var pick = instances.FirstOrDefault(i => string.Equals(i.InstanceName, preferredInstanceName, StringComparison.OrdinalIgnoreCase))
                ?? instances.FirstOrDefault(i => i.IsRunning)
                ?? instances[0];
            return new InstallRecommendation(false, true, pick.DataSource, true);
        }
    }
}
