namespace CytaVex.Installer.Core
{
    /// <summary>The newest CytaVex Desktop version the update feed offers, and where to get it.</summary>
    public sealed class DesktopRelease
    {
        public DesktopRelease(string version, string url)
        {
            Version = version;
            Url = url;
        }

        public string Version { get; }

        public string Url { get; }
    }
}
