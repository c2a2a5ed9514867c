namespace CytaVex.Installer.Core
{
    /// <summary>
    /// What one probe found for one tool of the server: its name, its verdict and the line the
    /// tray shows for it.
    /// </summary>
    public sealed class ToolReport
    {
        public ToolReport(string name, ToolHealth health, string detail)
        {
            Name = name;
            Health = health;
            Detail = detail;
        }

        public string Name { get; }

        public ToolHealth Health { get; }

        public string Detail { get; }
    }
}
