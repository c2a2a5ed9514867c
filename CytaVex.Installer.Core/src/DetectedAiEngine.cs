namespace CytaVex.Installer.Core
{
    /// <summary>
    /// A local AI engine (Ollama) found on a machine: the address the application talks to and its
    /// version, "?" when it is installed but did not say.
    /// </summary>
    public sealed class DetectedAiEngine
    {
        public DetectedAiEngine(string baseUrl, string version)
        {
            BaseUrl = baseUrl;
            Version = version;
        }

        public string BaseUrl { get; }

        public string Version { get; }
    }
}
