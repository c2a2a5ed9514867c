namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Commands that take a server component down.
    /// </summary>
    public static class ServerCleanup
    {
        /// <summary>
        /// The cmd.exe arguments that stop the AI engine: the startup task's running instance is
        /// ended, then the engine and its tray application. The task itself stays, so the engine
        /// comes back at the next server start. Single &amp; runs each step even if one before it
        /// finds nothing to stop.
        /// </summary>
        public static string StopOllamaCommand(string taskName) =>
            "/c schtasks /End /TN \"" + taskName + "\""
            + " & taskkill /F /T /IM \"ollama app.exe\""
            + " & taskkill /F /T /IM ollama.exe";
    }
}
