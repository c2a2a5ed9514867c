// Stand-in for WixToolset.BootstrapperApplicationApi (WiX Burn, not served): the engine calls a
// bootstrapper application makes.
using System;

namespace WixToolset.BootstrapperApplicationApi
{
    public interface IEngine
    {
        /// <summary>Throws when the variable is not set.</summary>
        string GetVariableString(string name);

        /// <summary>Throws when the variable is not set or is not a number.</summary>
        long GetVariableNumeric(string name);

        void SetVariableString(string name, string value, bool formatted);

        /// <summary>Replaces every [Variable] by its value; an unknown variable becomes empty.</summary>
        string FormatString(string format);

        /// <summary>Looks at what is installed; ends with DetectComplete.</summary>
        void Detect();

        /// <summary>Works out what the action will run; ends with PlanComplete.</summary>
        void Plan(LaunchAction action);

        /// <summary>Runs the plan; ends with ApplyComplete.</summary>
        void Apply(IntPtr hwndParent);

        /// <summary>Asks for the rights a per-machine package needs; ends with ElevateComplete.</summary>
        void Elevate(IntPtr hwndParent);

        void Log(string message);

        /// <summary>Ends the bundle with this exit code once the application returns.</summary>
        void Quit(int exitCode);
    }
}
