namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The verdict on a managed tool, ordered from best to worst so the overall verdict is the maximum.
    /// </summary>
    public enum ToolHealth
    {
        /// <summary>
        /// Keep this order: Overall takes the maximum, so reordering changes every combined
        /// verdict.
        /// </summary>
        Ok,
        Degraded,
        Down,
    }
}
