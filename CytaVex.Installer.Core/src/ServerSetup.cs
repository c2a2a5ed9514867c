using System;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// What the setup runs on the server once the chain has installed its packages: the power plan
    /// that keeps the machine awake, then, for a named instance the workstations reach as
    /// machine\instance, the SQL Browser. The runner (program, arguments) is handed in, so the rule
    /// needs no Windows host.
    /// </summary>
    public static class ServerSetup
    {
        /// <summary>A workstation runs nothing; the default instance answers on its port without the
        /// SQL Browser.</summary>
        public static void Run(bool serverRole, string instanceName, Action<string, string> run)
        {
            if (!serverRole)
                return;
            foreach (var arguments in ServerPowerPlan.Commands)
                run("powercfg.exe", arguments);
            if (ServerDetection.ServiceName(instanceName) == ServerDetection.DefaultInstance)
                return;
            foreach (var arguments in SqlBrowserService.Commands)
                run("sc.exe", arguments);
        }
    }
}
