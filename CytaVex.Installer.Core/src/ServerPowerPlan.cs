using System.Collections.Generic;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// The exact powercfg commands that stop an idle server machine from sleeping. Kept as data so
    /// the contract is readable (and testable) without mocking the shell.
    /// </summary>
    public static class ServerPowerPlan
    {
        /// <summary>
        /// AC timeouts of 0 mean never; turning hibernation off also removes the hibernation file
        /// path from sleep.
        /// </summary>
        public static IReadOnlyList<string> Commands { get; } = new[]
        {
            "/change standby-timeout-ac 0",
            "/change hibernate-timeout-ac 0",
            "/hibernate off"
        };
    }
}
