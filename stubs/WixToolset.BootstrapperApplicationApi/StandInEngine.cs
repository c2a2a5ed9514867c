// Stand-in for the WiX Burn engine (not served, a whole installer engine): it keeps the bundle
// variables, formats strings with them and answers Detect, Plan, Apply and Elevate with their
// completion callbacks on a worker thread, as Burn does. It carries no package chain, so it finds
// nothing installed and applies no package.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WixToolset.BootstrapperApplicationApi
{
    internal sealed class StandInEngine : IEngine
    {
        private static readonly Regex VariableReference = new Regex(@"\[([A-Za-z_][A-Za-z0-9_.]*)\]");

        private readonly BootstrapperApplication _application;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly object _gate = new object();
        private readonly string _logPath = Path.Combine(Path.GetTempPath(), "CytaVexSetup.log");

        public StandInEngine(BootstrapperApplication application)
        {
            _application = application;
            // The built-in variables Burn defines that the setup reads.
            _variables["WixBundleInstalled"] = "0";
            _variables["LocalAppDataFolder"] =
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
        }

        public int ExitCode { get; private set; }

        public string GetVariableString(string name)
        {
            lock (_gate)
            {
                if (!_variables.TryGetValue(name, out var value))
                    throw new KeyNotFoundException("Bundle variable not set: " + name);
                return value;
            }
        }

        public long GetVariableNumeric(string name) =>
            long.Parse(GetVariableString(name), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public void SetVariableString(string name, string value, bool formatted)
        {
            lock (_gate)
                _variables[name] = formatted ? FormatString(value) : value;
        }

        public string FormatString(string format)
        {
            if (format == null) return string.Empty;
            lock (_gate)
                return VariableReference.Replace(format,
                    m => _variables.TryGetValue(m.Groups[1].Value, out var value) ? value : string.Empty);
        }

        public void Detect() => Later(() => _application.OnDetectComplete(0));

        public void Plan(LaunchAction action)
        {
            Log("plan " + action);
            Later(() => _application.OnPlanComplete(0));
        }

        public void Apply(IntPtr hwndParent) => Later(() =>
        {
            _application.OnApplyBegin();
            _application.OnProgress(100);
            _application.OnApplyComplete(0);
        });

        /// <summary>
        /// Reports success at once without asking for elevation, unlike Burn, which requests the
        /// rights and can report a refusal.
        /// </summary>
        public void Elevate(IntPtr hwndParent) => Later(() => _application.OnElevateComplete(0));

        public void Log(string message)
        {
            try
            {
                lock (_gate)
                    File.AppendAllText(_logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        + "  " + message + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

        public void Quit(int exitCode) => ExitCode = exitCode;

        private static void Later(Action callback) => Task.Run(callback);
    }
}
