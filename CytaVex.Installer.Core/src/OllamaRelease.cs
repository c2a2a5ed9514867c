namespace CytaVex.Installer.Core
{
    /// <summary>The latest published AI engine release: its version and its Windows setup download.</summary>
    public sealed class OllamaRelease
    {
        public OllamaRelease(string version, string url, long sizeBytes)
        {
            Version = version;
            Url = url;
            SizeBytes = sizeBytes;
        }

        /// <summary>The version without the tag's leading "v", e.g. 0.5.7.</summary>
        public string Version { get; }

        /// <summary>Where OllamaSetup.exe is downloaded from.</summary>
        public string Url { get; }

        /// <summary>The setup's size as published; 0 when unknown.</summary>
        public long SizeBytes { get; }
    }
}
