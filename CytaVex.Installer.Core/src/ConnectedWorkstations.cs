namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The count of workstations currently connected to the application.
    /// </summary>
    public static class ConnectedWorkstations
    {
        /// <summary>
        /// Must equal the literal in CountSql; the query does not use this constant.
        /// </summary>
        public const string ApplicationName = "CytaVex";

        /// <summary>
        /// DISTINCT host_name counts machines, so several sessions from one workstation count once.
        /// </summary>
        public const string CountSql =
            "SELECT COUNT(DISTINCT host_name) FROM sys.dm_exec_sessions " +
            "WHERE program_name = N'CytaVex' AND is_user_process = 1;";
    }
}
