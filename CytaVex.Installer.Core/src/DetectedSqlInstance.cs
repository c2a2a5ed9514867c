namespace CytaVex.Installer.Core
{
    /// <summary>
    /// A SQL Server instance installed on this machine, with what the registry and the service
    /// manager say about it.
    /// </summary>
    public sealed class DetectedSqlInstance
    {
        public DetectedSqlInstance(string instanceName, string instanceId, string dataSource, string version, ServiceState state)
        {
            InstanceName = instanceName;
            InstanceId = instanceId;
            DataSource = dataSource;
            Version = version;
            State = state;
        }

        /// <summary>The registry name: MSSQLSERVER for the default instance, else the named instance.</summary>
        public string InstanceName { get; }

        /// <summary>The instance id, e.g. MSSQL16.SQLEXPRESS.</summary>
        public string InstanceId { get; }

        /// <summary>What goes into a connection string: PC1 or PC1\SQLEXPRESS.</summary>
        public string DataSource { get; }

        /// <summary>The instance version, e.g. 16.0.1000.6; null when unknown.</summary>
        public string Version { get; }

        public ServiceState State { get; }

        public bool IsRunning => State == ServiceState.Running;

        /// <summary>The product the version number stands for ("SQL Server 2022"), or the bare number.</summary>
        public string VersionLabel => ServerDetection.ProductName(Version);
    }
}
