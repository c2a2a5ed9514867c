/*
 * Tray popup menu: the owner pushes its current state in through Fill, and Reveal or ShowNearTray
 * place the window in the corner of the cursor's screen nearest the cursor. Each row click hides
 * the window first, then calls the matching operation on the owning TrayIcon. Operations that
 * return a task and fault are written to the tray log. Losing activation or pressing Escape hides
 * the window, so it behaves like a transient context menu.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CytaVex.Installer.Core;

namespace CytaVex.ServerTray
{
    /// <summary>
    ///     Menu rapide de la zone de notification. Le menu se masque avant
    ///     d'exécuter l'action choisie ; les actions asynchrones en échec sont journalisées.
    /// </summary>
    public partial class TrayMenuWindow : Window
    {
        /// <summary>
        /// The tray icon that carries out every action; this window only forwards clicks to it.
        /// </summary>
        private readonly TrayIcon _owner;

        internal TrayMenuWindow(TrayIcon owner)
        {
            InitializeComponent();
            _owner = owner;
            TitleText.Text = Loc.T("TrayName");
            RestartAiRow.Content = Loc.T("TrayRestartAi");
            StopAiRow.Content = Loc.T("TrayStopAi");
            StartRealtimeRow.Content = Loc.T("TrayStartRealtime");
            StopRealtimeRow.Content = Loc.T("TrayStopRealtime");
            RestartSqlRow.Content = Loc.T("TrayRestartSql");
            BackupRow.Content = Loc.T("TrayBackupNow");
            RemoteSupportRow.Content = Loc.T("TrayRemoteSupport");
            OpenLogRow.Content = Loc.T("TrayOpenLog");
            QuitRow.Content = Loc.T("TrayQuit");

            // Clicking anywhere outside the window deactivates it, which dismisses the menu.
            Deactivated += delegate { Hide(); };
            PreviewKeyDown += delegate (object _, KeyEventArgs e)
            {
                if (e.Key == Key.Escape)
                {
                    Hide();
                }
            };
        }

        /// <summary>
        /// Rebuilds the rows from a state snapshot, so calling it before ShowNearTray lets the
        /// measured height reflect which rows are shown or collapsed.
        /// </summary>
        internal void Fill(IEnumerable<StatusLine> lines, ToolHealth overall, string state,
            string update, bool backupRunning, string backupLabel, bool canRestartSql,
            bool aiRunning, bool realtimeInstalled, bool realtimeRunning)
        {
            // Copies the sequence so the list is bound to a fixed snapshot rather than to an
            // enumerable that could be re-evaluated.
            Lines.ItemsSource = new List<StatusLine>(lines);
            StateChipText.Text = state;
            // FindResource throws if the key is absent, so all six chip style keys must exist in
            // the window or application resources.
            StateChip.Style = (Style)FindResource(ChipStyle(overall));
            StateChipText.Style = (Style)FindResource(ChipTextStyle(overall));
            UpdateRow.Content = update ?? string.Empty;
            // Only null hides the update row; an empty string still shows an empty row.
            UpdateRow.Visibility = update == null ? Visibility.Collapsed : Visibility.Visible;
            BackupRow.Content = backupLabel;
            // Greys the row out while a backup runs, so a second backup cannot be started from the
            // menu.
            BackupRow.IsEnabled = !backupRunning;
            RestartSqlRow.Visibility = canRestartSql ? Visibility.Visible : Visibility.Collapsed;
            // « Arrêter l'IA » ne s'affiche que si elle est bien en marche : évite un
            // clic inutile sur un service déjà arrêté.
            StopAiRow.Visibility = aiRunning ? Visibility.Visible : Visibility.Collapsed;
            // Deux boutons distincts selon l'état réel du service temps réel, pour n'afficher
            // que l'action utile au moment du clic.
            StartRealtimeRow.Visibility = realtimeInstalled && !realtimeRunning
                ? Visibility.Visible : Visibility.Collapsed;
            // When the realtime service is not installed, both its start and stop rows are
            // collapsed.
            StopRealtimeRow.Visibility = realtimeInstalled && realtimeRunning
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Any health value other than Ok or Degraded, including values added later, falls back to the
        /// danger style.
        /// </summary>
        private static string ChipStyle(ToolHealth health)
        {
            switch (health)
            {
                case ToolHealth.Ok:
                    return "ChipOk";
                case ToolHealth.Degraded:
                    return "ChipWarn";
                default:
                    return "ChipDanger";
            }
        }

        /// <summary>
        /// Uses the same three severity levels as ChipStyle, so the chip and its text always agree.
        /// </summary>
        private static string ChipTextStyle(ToolHealth health)
        {
            switch (health)
            {
                case ToolHealth.Ok:
                    return "ChipOkText";
                case ToolHealth.Degraded:
                    return "ChipWarnText";
                default:
                    return "ChipDangerText";
            }
        }

        /// <summary>
        /// Unlike ShowNearTray, this never hides the menu: an already open menu is only brought to
        /// the front.
        /// </summary>
        internal void Reveal()
        {
            if (IsVisible)
            {
                Activate();
                return;
            }
            ShowNearTray();
        }

        internal void ShowNearTray()
        {
            // A second call while the menu is open closes it, so the method acts as a toggle.
            if (IsVisible)
            {
                Hide();
                return;
            }
            // On la place hors champ avant de la mesurer : sa vraie hauteur dépend de
            // l'état affiché, qui n'est connu qu'au moment de l'affichage.
            Left = -10000;
            Top = -10000;
            Show();
            // Forces a layout pass so that ActualWidth and ActualHeight are valid before they are
            // read below.
            UpdateLayout();

            PresentationSource source = PresentationSource.FromVisual(this);
            // Without a composition target there is no transform between device pixels and DIPs,
            // so positioning stops here.
            if (source?.CompositionTarget == null)
            {
                return;
            }
            // The cursor and working area come from Windows Forms in device pixels, so the window
            // size is converted to pixels too.
            System.Drawing.Point cursor = System.Windows.Forms.Control.MousePosition;
            System.Drawing.Rectangle screen = System.Windows.Forms.Screen
                .FromPoint(cursor).WorkingArea;
            Point size = source.CompositionTarget.TransformToDevice.Transform(
                new Point(ActualWidth, ActualHeight));

            // Working area 0 to 1920, window 300 px wide: a cursor at x=1800 is past the midpoint
            // 960, so left is 1620; a cursor at x=100 gives left 0.
            double left = cursor.X > screen.Left + screen.Width / 2
                ? screen.Right - size.X : screen.Left;
            double top = cursor.Y > screen.Top + screen.Height / 2
                ? screen.Bottom - size.Y : screen.Top;
            // Clamping keeps the window inside the working area; if the window is wider than the
            // area, Max pins it to the left edge.
            left = Math.Max(screen.Left, Math.Min(left, screen.Right - size.X));
            top = Math.Max(screen.Top, Math.Min(top, screen.Bottom - size.Y));

            // Left and Top are in DIPs, so the pixel position is converted back with this window's
            // own DPI transform.
            Point dip = source.CompositionTarget.TransformFromDevice.Transform(new Point(left, top));
            Left = dip.X;
            Top = dip.Y;
            Activate();
        }

        private void UpdateRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.OpenUpdate);
        }

        private void RestartAiRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.RestartAiEngine);
        }

        private void StopAiRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.StopAiEngine);
        }

        private void StartRealtimeRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.StartRealtime);
        }

        private void StopRealtimeRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.StopRealtime);
        }

        private void RestartSqlRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.RestartSqlServer);
        }

        private void BackupRow_Click(object sender, RoutedEventArgs e)
        {
            // The explicit delegate type selects the task overload of Act, so a failed backup is
            // logged.
            Act(new Func<Task>(_owner.BackupNow));
        }

        private void RemoteSupportRow_Click(object sender, RoutedEventArgs e)
        {
            Act(new Func<Task>(_owner.OpenRemoteSupport));
        }

        private void OpenLogRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.OpenLog);
        }

        private void QuitRow_Click(object sender, RoutedEventArgs e)
        {
            Act(_owner.Quit);
        }

        /// <summary>
        /// Hiding first closes the menu before the action runs. Exceptions thrown here reach the
        /// click handler.
        /// </summary>
        private void Act(Action action)
        {
            Hide();
            action();
        }

        private void Act(Func<Task> action)
        {
            Hide();
            // Only faulted tasks are logged; cancelled or successful ones produce nothing. An
            // exception thrown before the task is returned is not caught here.
            action().ContinueWith(
                t => TrayLog.Line("action échouée : " + t.Exception?.ToString()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
