// Stand-in for WixToolset.BootstrapperApplicationApi (WiX Burn, not served). The real call hands the
// application to the Burn engine process; this one hosts it with StandInEngine, in this process.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public static class ManagedBootstrapperApplication
    {
        /// <summary>Runs the application against the engine; returns the exit code the engine was told to quit with.</summary>
        public static int Run(BootstrapperApplication application)
        {
            var engine = new StandInEngine(application);
            application.Attach(engine, StandInCommand.Parse(Environment.GetCommandLineArgs()));
            application.Run();
            return engine.ExitCode;
        }
    }
}
