using CytaVex.Realtime;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The realtime hub as the server runs it: a Windows service, started and stopped through
    /// cmd.exe by the tray's elevated actions, answering a health request on the hub port.
    /// </summary>
    public static class RealtimeHub
    {
        /// <summary>The Windows service the server components register for the hub.</summary>
        public const string ServiceName = "CytaVexRealtime";

        /// <summary>The path the hub answers health requests on.</summary>
        public const string HealthPath = "/health";

        public static string StartCommand() => "/c net start \"" + ServiceName + "\"";

        public static string StopCommand() => "/c net stop \"" + ServiceName + "\"";

        /// <summary>The health address on this host, on the hub's default port.</summary>
        public static string HealthUrl(string host) => $"http://{host}:{RealtimeContract.DefaultPort}{HealthPath}";
    }
}
