using System.Collections.Generic;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The steps that make a SQL Server Express named instance reachable as machine\instance.
    /// </summary>
    /// <remarks>
    /// The SQL Browser service is set to start automatically and then started; the `config` and
    /// `start` commands run as separate statements, in that order.
    /// </remarks>
    public static class SqlBrowserService
    {
        /// <summary>
        /// The service name the commands below address; keep both in step.
        /// </summary>
        public const string ServiceName = "SQLBrowser";

        /// <summary>
        /// Order matters: start before config would leave the service off after the next reboot.
        /// </summary>
        public static IReadOnlyList<string> Commands { get; } = new[]
        {
            "config SQLBrowser start= auto",
            "start SQLBrowser"
        };
    }
}
