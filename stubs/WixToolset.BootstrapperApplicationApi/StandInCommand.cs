// Stand-in for WixToolset.BootstrapperApplicationApi (WiX Burn, not served): the bundle command line
// read from the process arguments (/uninstall, /quiet, /passive), as Burn reads its own.
using System;
using System.Collections.Generic;

namespace WixToolset.BootstrapperApplicationApi
{
    internal sealed class StandInCommand : IBootstrapperCommand
    {
        public LaunchAction Action { get; private set; } = LaunchAction.Install;

        public Display Display { get; private set; } = Display.Full;

        public RelationType Relation => RelationType.None;

        public static StandInCommand Parse(IEnumerable<string> arguments)
        {
            var command = new StandInCommand();
            foreach (var argument in arguments)
            {
                switch (argument.TrimStart('/', '-').ToLowerInvariant())
                {
                    case "uninstall": command.Action = LaunchAction.Uninstall; break;
                    case "quiet": case "silent": case "q": command.Display = Display.None; break;
                    case "passive": command.Display = Display.Passive; break;
                }
            }
            return command;
        }
    }
}
