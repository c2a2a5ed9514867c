/*
 * Keeps a notification-area icon and its menu window in step with server health. A 30-second timer
 * and each action call ProbeAsync, which rebuilds the status rows, the update label and the
 * running flags, then pushes them to the menu through Refill. Menu actions read the state left by
 * the last finished probe. Actions that change the server run through RunElevated and then probe
 * again. TrayLog writes actions and state changes to a size-capped file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using CytaVex.Installer.Core;
using Application = System.Windows.Application;

namespace CytaVex.ServerTray
{
    /// <summary>
    /// The notification-area icon, its probes and the work its menu starts.
    /// </summary>
    /// <remarks>
    /// Every action that changes the server runs elevated, so each one shows the Windows
    /// consent screen. The tray itself never holds those rights.
    /// </remarks>
    internal sealed class TrayIcon : IDisposable
    {
        /// <summary>
        /// Allows only word characters, $, #, @, space, dot and hyphen. A name with a quote, &amp;
        /// or another cmd metacharacter is therefore rejected before it is joined into the elevated
        /// command line. For example, MSSQL$SQLEXPRESS matches, but a name containing a quote does
        /// not.
        /// </summary>
        private static readonly Regex SafeServiceName = new Regex(@"^[\w$#@ .\-]+$");

        private readonly NotifyIcon _icon;
        private readonly DispatcherTimer _timer;
        private readonly TrayMenuWindow _menu;
        /// <summary>
        /// Null until the first probe finishes. Each new overall state is compared with it to
        /// decide whether to log a transition and which alert to raise.
        /// </summary>
        private ToolHealth? _lastOverall;
        // The Windows service name of the local SQL Server instance, found at the last probe.
        private string _sqlServiceName;
        private string _updateUrl;
        private string _update;
        /// <summary>
        /// Stops probes from overlapping. A timer tick, an action refresh or a finished backup may
        /// call ProbeAsync while one is still awaiting, and that later call just returns.
        /// </summary>
        private bool _probing;
        private bool _backupRunning;
        private bool _aiRunning;
        private bool _realtimeInstalled;
        private bool _realtimeRunning;

        private ToolHealth _overall = ToolHealth.Degraded;
        private List<StatusLine> _lines = new List<StatusLine>();

        public TrayIcon()
        {
            _menu = new TrayMenuWindow(this);
            Refill();

            _icon = new NotifyIcon
            {
                Icon = StatusIcon.For(ToolHealth.Degraded),
                Text = Hover(Loc.T("TrayFirstProbe")),
                Visible = true
            };
            _icon.MouseUp += (_, e) =>
            {
                if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) _menu.ShowNearTray();
            };
            _icon.BalloonTipClicked += (_, __) => _menu.ShowNearTray();

            // Probed again every 30 seconds rather than read once at start-up.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            _timer.Tick += async (_, __) => await ProbeAsync();
            _timer.Start();

            // The first probe starts at once instead of after 30 seconds, and it is not awaited
            // because a constructor cannot await.
            _ = ProbeAsync();
        }

        /// <summary>NotifyIcon.Text is capped at 63 characters, longer text throws.</summary>
        private static string Hover(string state)
        {
            var text = Loc.F("TrayHover", Loc.T("TrayName"), state);
            // For example, a formatted 70-character string is cut to its first 63 characters,
            // while shorter strings pass through unchanged.
            return text.Length <= 63 ? text : text.Substring(0, 63);
        }

        private async Task ProbeAsync()
        {
            if (_probing) return;
            _probing = true;
            try
            {
                var snapshot = await Probes.TakeAsync();
                var instance = Probes.FindLocalInstance();
                // Null when no local instance is found. Refill then passes false for the SQL
                // entry, and RestartSqlServer returns without doing anything.
                _sqlServiceName = instance == null ? null : ServerDetection.ServiceName(instance);

                // The row order is fixed: SQL, AI and workstations come first, then realtime,
                // backup, disk and models when they are present. Rows built with a null health get
                // a transparent dot.
                var lines = new List<StatusLine>
                {
                    Line($"{snapshot.Sql.Name} : {snapshot.Sql.Detail}", snapshot.Sql.Health),
                    Line($"{snapshot.Ai.Name} : {snapshot.Ai.Detail}", snapshot.Ai.Health),
                    Line(ServerHealth.WorkstationsLabel(snapshot.Workstations), null)
                };
                if (snapshot.Realtime != null)
                    lines.Add(Line($"{snapshot.Realtime.Name} : {snapshot.Realtime.Detail}", snapshot.Realtime.Health));
                Add(lines, snapshot.Backup);
                Add(lines, snapshot.Disk);
                if (!string.IsNullOrEmpty(snapshot.ModelsLabel)) lines.Add(Line(snapshot.ModelsLabel, null));
                _lines = lines;

                var release = await Probes.LatestReleaseAsync();
                _update = ServerExtras.UpdateLabel(Probes.ReadInstalledDesktopVersion(), release?.Version);
                // The URL is kept only when UpdateLabel returned a label, so OpenUpdate does
                // nothing unless an update is shown.
                _updateUrl = _update == null ? null : release?.Url;
                // Any state other than Down, including Degraded, counts as running. Realtime, by
                // contrast, counts as running only when it is Ok.
                _aiRunning = snapshot.Ai.Health != ToolHealth.Down;
                _realtimeInstalled = snapshot.Realtime != null;
                _realtimeRunning = snapshot.Realtime != null && snapshot.Realtime.Health == ToolHealth.Ok;

                _overall = snapshot.Overall;
                _icon.Icon = StatusIcon.For(snapshot.Overall);
                _icon.Text = Hover(Describe(snapshot.Overall));
                Refill();

                // AlertFor gets the previous state (null on the first probe) and the new one. A
                // transition is logged only when the state changes, including on the first probe.
                // A balloon appears only when an alert text comes back, with the Info icon for Ok
                // and Warning otherwise.
                var alert = ServerHealth.AlertFor(_lastOverall, snapshot.Overall, snapshot.Tools);
                if (_lastOverall != snapshot.Overall)
                    TrayLog.Line($"état {_lastOverall?.ToString() ?? "(première sonde)"} → {snapshot.Overall}" + (alert == null ? "" : " : " + alert));
                _lastOverall = snapshot.Overall;
                if (alert != null)
                    _icon.ShowBalloonTip(5000, Loc.T("TrayName"), alert,
                        snapshot.Overall == ToolHealth.Ok ? ToolTipIcon.Info : ToolTipIcon.Warning);
            }
            finally { _probing = false; }
        }

        private static void Add(List<StatusLine> lines, ToolReport report)
        {
            if (report == null || string.IsNullOrEmpty(report.Detail)) return;
            lines.Add(Line(report.Detail, report.Health));
        }

        private static StatusLine Line(string text, ToolHealth? health)
        {
            return new StatusLine(text, health == null ? null : DotOf(health.Value));
        }

        private static Brush DotOf(ToolHealth health)
        {
            switch (health)
            {
                case ToolHealth.Ok: return Palette("GreenBrush2");
                case ToolHealth.Degraded: return Palette("GoldBrush");
                default: return Palette("RedBrush2");
            }
        }

        /// <summary>
        /// The ResourceDictionary indexer returns null for a missing key. StatusLine then turns
        /// that null into a transparent dot.
        /// </summary>
        private static Brush Palette(string key) => (Brush)Application.Current.Resources[key];

        private void Refill()
        {
            _menu.Fill(_lines, _overall, Describe(_overall), _update,
                _backupRunning, _backupRunning ? Loc.T("TrayBackupRunning") : Loc.T("TrayBackupNow"),
                _sqlServiceName != null, _aiRunning, _realtimeInstalled, _realtimeRunning);
        }

        private static string Describe(ToolHealth health)
        {
            switch (health)
            {
                case ToolHealth.Ok: return Loc.T("TrayStateOk");
                case ToolHealth.Degraded: return Loc.T("TrayStateDegraded");
                default: return Loc.T("TrayStateDown");
            }
        }

        public void OpenUpdate() { if (_updateUrl != null) OpenUrl(_updateUrl); }

        public void RestartAiEngine()
        {
            TrayLog.Line("action : relancer le moteur IA");
            RunElevated("schtasks.exe", "/Run /TN \"CytaVex Ollama\"");
            RefreshAfterAction();
        }

        public void StopAiEngine()
        {
            // Each stop, restart or quit action asks first and returns, with nothing logged or
            // run, if the answer is No.
            if (!TrayDialog.Ask(Loc.T("TrayName"), Loc.T("TrayStopAiConfirm"))) return;
            TrayLog.Line("action : arrêter le moteur IA");
            RunElevated("cmd.exe", ServerCleanup.StopOllamaCommand("CytaVex Ollama"));
            RefreshAfterAction();
        }

        public void StartRealtime()
        {
            TrayLog.Line("action : démarrer le temps réel");
            RunElevated("cmd.exe", RealtimeHub.StartCommand());
            RefreshAfterAction();
        }

        public void StopRealtime()
        {
            if (!TrayDialog.Ask(Loc.T("TrayName"), Loc.T("TrayStopRealtimeConfirm"))) return;
            TrayLog.Line("action : arrêter le temps réel");
            RunElevated("cmd.exe", RealtimeHub.StopCommand());
            RefreshAfterAction();
        }

        public void RestartSqlServer()
        {
            // The Windows service name, not the instance name.
            var name = _sqlServiceName;
            if (name == null) return;
            // Only a plain service name may go into the elevated command line.
            if (!SafeServiceName.IsMatch(name)) return;
            if (!TrayDialog.Ask(Loc.T("TrayName"), Loc.T("TrayRestartSqlConfirm"))) return;
            TrayLog.Line($"action : redémarrer {name}");
            // The two commands are joined with &, so net start runs after net stop whatever stop
            // returns. Both run in one elevated cmd process, so a single consent prompt covers the
            // whole restart.
            RunElevated("cmd.exe", "/c net stop \"" + name + "\" & net start \"" + name + "\"");
            RefreshAfterAction();
        }

        public async Task BackupNow()
        {
            // A second call while a backup runs returns at once. The flag also switches the menu
            // label through Refill.
            if (_backupRunning) return;
            _backupRunning = true;
            Refill();
            try
            {
                TrayLog.Line("action : sauvegarder maintenant");
                // The backup runs on a thread-pool thread so the UI stays responsive, and its text
                // result is shown in a dialog.
                var outcome = await Task.Run(() => BackupRunner.Run());
                TrayDialog.Tell(Loc.T("TrayBackupCaption"), outcome);
            }
            finally
            {
                // Reset in finally so the entry is enabled again even if Run throws. In that case
                // the exception propagates and the follow-up probe is skipped.
                _backupRunning = false;
                Refill();
            }
            _ = ProbeAsync();
        }

        public async Task OpenRemoteSupport()
        {
            var anyDesk = Probes.FindAnyDesk();
            if (anyDesk == null)
            {
                if (TrayDialog.Ask(Loc.T("TrayRemoteSupportCaption"), Loc.T("TrayAnyDeskMissing")))
                    OpenUrl("https://anydesk.com/fr/downloads/windows");
                return;
            }

            TrayLog.Line("action : assistance à distance");
            // The tool is launched before its code is read, and a failed launch is ignored.
            try { Process.Start(new ProcessStartInfo { FileName = anyDesk, UseShellExecute = true }); } catch { }

            // The code is read off the UI thread.
            var id = await Task.Run(() => Probes.ReadAnyDeskId(anyDesk));
            if (id == null)
            {
                TrayDialog.Tell(Loc.T("TrayRemoteSupportCaption"), Loc.T("TrayAnyDeskRunning"));
                return;
            }
            new SupportCodeWindow(id).ShowDialog();
        }

        public void OpenLog()
        {
            // The file is created if it is missing, so there is always something to open.
            try
            {
                if (!File.Exists(TrayLog.Path)) TrayLog.Line("journal ouvert");
                Process.Start(new ProcessStartInfo { FileName = TrayLog.Path, UseShellExecute = true });
            }
            catch { }
        }

        public void Quit()
        {
            if (!TrayDialog.Ask(Loc.T("TrayName"), Loc.T("TrayQuitConfirm"))) return;
            TrayLog.Line("action : quitter");
            Application.Current.Shutdown();
        }

        public void Reveal()
        {
            TrayLog.Line("raccourci : ouverture du menu demandée");
            // A dialog already on screen has the focus and keeps it - the shortcut does not
            // open a second menu over it.
            foreach (Window window in Application.Current.Windows)
            {
                // The first visible window other than the menu is activated and the method
                // returns. The menu therefore opens only when no other window is showing.
                if (window != _menu && window.IsVisible) { window.Activate(); return; }
            }
            _menu.Reveal();
        }

        private static void OpenUrl(string url)
        {
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); } catch { }
        }

        private void RefreshAfterAction()
        {
            // Probes once right away and again ten seconds later, because an elevated command may
            // still be waiting for consent or running during the first probe. The one-shot timer
            // stops itself on its first tick.
            _ = ProbeAsync();
            var once = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            once.Tick += async (s, __) => { ((DispatcherTimer)s).Stop(); await ProbeAsync(); };
            once.Start();
        }

        // Starts the command elevated; Windows asks for consent each time.
        private static void RunElevated(string fileName, string arguments)
        {
            // Declining the consent screen makes Process.Start throw. The empty catch turns a
            // refused or failed start into no action, and the caller still refreshes.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = true,
                    Verb = "runas"
                });
            }
            catch { }
        }

        public void Dispose()
        {
            // The timer stops first so no later tick touches the icon after it is disposed. The
            // icon is hidden before disposal so it leaves the notification area.
            _timer.Stop();
            _icon.Visible = false;
            _icon.Dispose();
            _menu.Close();
        }
    }

    /// <summary>
    /// Where the tray's own actions and state changes are written down.
    /// </summary>
    internal static class TrayLog
    {
        /// <summary>
        /// The log sits in the machine-wide application-data folder, so every user of the machine
        /// shares it.
        /// </summary>
        public static readonly string Path = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CytaVex", "tray.log");

        public static void Line(string message)
        {
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                // Past 1 MB the log starts over, so it stays small.
                if (File.Exists(Path) && new FileInfo(Path).Length > 1024 * 1024) File.Delete(Path);
                // The size test is strictly greater than: a file of exactly 1,048,576 bytes is
                // kept, while one byte more deletes it and this line starts a new file. Any
                // failure while writing is ignored, so logging never throws to the caller.
                File.AppendAllText(Path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + Environment.NewLine);
            }
            catch { }
        }
    }

    /// <summary>One row of the tray's status, already worded.</summary>
    public sealed class StatusLine
    {
        public StatusLine(string text, Brush dot)
        {
            Text = text;
            // A null brush becomes Transparent, so Dot is never null.
            Dot = dot ?? Brushes.Transparent;
        }

        public string Text { get; }
        public Brush Dot { get; }
    }
}
