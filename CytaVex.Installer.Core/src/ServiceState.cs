namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The result of checking whether a registered service is up right now.
    /// </summary>
    public enum ServiceState
    {
        /// <summary>
        /// Default value, so an unset state reads as Unknown, never Running.
        /// </summary>
        Unknown,
        Running,
        Stopped,
    }
}
