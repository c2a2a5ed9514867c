using System.Globalization;
using CytaVex.Installer.Core;
using CytaVex.Installer.Shared;
using CytaVex.SetupUI.Support;
using WixToolset.BootstrapperApplicationApi;

namespace CytaVex.SetupUI
{
    internal static class Program
    {
        // Instance name other processes use to detect that the setup is running.
        internal const string SetupInstanceName = "CytaVexSetup";

        private static int Main()
        {
            // The culture is set before any window or bootstrapper text is created, so all Loc
            // lookups use it.
            Loc.UseCulture(CultureInfo.CurrentUICulture);
            // Hold the "setup running" instance lock for as long as the bootstrapper runs.
            CytaVexBA ba;
            // The lock is passed to the bootstrapper application and released when the using block
            // ends after Run returns.
            using (SingleInstance setupInstance = SingleInstance.Claim(SetupInstanceName, null))
            {
                ba = new CytaVexBA(setupInstance);
                ManagedBootstrapperApplication.Run(ba);
            }
            // The instance lock is released by now; start the deferred removal of previous
            // versions so it runs after this bundle has finished.
            PreviousVersions.RemoveInTheBackground(ba.LeftoverUninstallCommands);
            return 0;
        }
    }
}
