using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using CytaVex.Installer.Shared;
using CytaVex.SetupUI.Support;
using WixToolset.BootstrapperApplicationApi;

namespace CytaVex.SetupUI
{
    /// <summary>
    /// The bootstrapper application the bundle runs: it shows the setup window on its own UI
    /// thread, hands the engine's callbacks to <see cref="ShellViewModel"/> on that thread, and
    /// carries out what the view model asks of the engine and the window.
    /// </summary>
    public sealed class CytaVexBA : BootstrapperApplication
    {
        /// <summary>Windows' "another installation is already in progress".</summary>
        private const int AlreadyRunningExitCode = 1618;

        private readonly SingleInstance _setupInstance;
        private readonly List<string> _relatedBundleIds = new List<string>();
        private Dispatcher _dispatcher;
        private MainWindow _window;
        private ShellViewModel _shell;
        private TaskCompletionSource<int> _elevation;
        private int _exitCode;

        public CytaVexBA(SingleInstance setupInstance)
        {
            _setupInstance = setupInstance;
        }

        /// <summary>
        /// Quiet uninstall commands of earlier bundles that are still registered after this one
        /// installed; Program removes them once the bundle has ended.
        /// </summary>
        public List<string> LeftoverUninstallCommands { get; } = new List<string>();

        public IEngine EngineApi => Engine;

        public IntPtr WindowHandle => _window == null ? IntPtr.Zero : new WindowInteropHelper(_window).Handle;

        private bool ShowsUi => Command.Display == Display.Full || Command.Display == Display.Unknown;

        protected override void Run()
        {
            if (!_setupInstance.IsFirst)
            {
                Log("another CytaVex setup is already running - this one stops");
                Engine.Quit(AlreadyRunningExitCode);
                return;
            }

            // WPF needs a single-threaded apartment, which the bundle's own thread is not.
            var ui = new Thread(RunUi);
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();
            Engine.Quit(_exitCode);
        }

        private void RunUi()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _shell = new ShellViewModel(this);
            _window = new MainWindow { DataContext = _shell };
            _shell.AttachWindow(_window);
            if (ShowsUi) _window.Show();

            Engine.Detect();
            Dispatcher.Run();
        }

        public void Log(string message) => Engine.Log(message);

        public void SetExitCode(int exitCode) => _exitCode = exitCode;

        /// <summary>Closes the window and ends the UI thread; the bundle then quits with the code.</summary>
        public void ShutdownUi(int exitCode)
        {
            _exitCode = exitCode;
            OnUi(() =>
            {
                _window.AllowClose = true;
                _window.Close();
                _dispatcher.InvokeShutdown();
            });
        }

        /// <summary>Runs the action on the UI thread: at once from there, queued from elsewhere.</summary>
        public void OnUi(Action action)
        {
            if (_dispatcher.CheckAccess()) action();
            else _dispatcher.BeginInvoke(action);
        }

        /// <summary>Asks the engine for the rights per-machine packages need; a negative status means refused.</summary>
        public Task<int> ElevateAsync()
        {
            _elevation = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            Engine.Elevate(WindowHandle);
            return _elevation.Task;
        }

        /// <summary>Brings the window back over the consent screen and the package windows.</summary>
        public void BringToFront() => OnUi(() =>
        {
            if (!_window.IsVisible) return;
            if (_window.WindowState == WindowState.Minimized) _window.WindowState = WindowState.Normal;
            _window.Activate();
            _window.Topmost = true;
            _window.Topmost = false;
        });

        protected override void OnDetectRelatedBundle(string bundleId, RelationType relationType, string version)
        {
            if (relationType != RelationType.Upgrade) return;
            _relatedBundleIds.Add(bundleId);
            OnUi(() => _shell.PreviousVersion = version);
        }

        protected override void OnDetectPackageComplete(string packageId, bool present) =>
            OnUi(() => _shell.PackageDetected(packageId, present));

        protected override void OnDetectComplete(int status) => OnUi(() => _shell.DetectComplete(status));

        protected override void OnPlanComplete(int status) => OnUi(() => _shell.PlanComplete(status));

        protected override void OnApplyBegin() => OnUi(_shell.ApplyBegan);

        protected override void OnExecutePackageBegin(string packageId) => OnUi(() => _shell.PackageBegan(packageId));

        protected override void OnExecutePackageComplete(string packageId, int status) =>
            OnUi(() => _shell.PackageCompleted(packageId, status));

        protected override void OnProgress(int overallPercentage) => OnUi(() => _shell.Progress(overallPercentage));

        protected override void OnError(string message) => OnUi(() => _shell.EngineError(message));

        protected override void OnApplyComplete(int status)
        {
            // An install that went through leaves the earlier bundles it replaced; the ones that
            // are still registered are removed after this bundle ends.
            if (status >= 0 && !_shell.IsUninstall)
            {
                foreach (var bundleId in _relatedBundleIds)
                {
                    var command = PreviousVersions.StillRegistered(bundleId);
                    if (command != null) LeftoverUninstallCommands.Add(command);
                }
            }
            OnUi(() => _shell.ApplyComplete(status));
        }

        protected override void OnElevateComplete(int status) => _elevation?.TrySetResult(status);
    }
}
