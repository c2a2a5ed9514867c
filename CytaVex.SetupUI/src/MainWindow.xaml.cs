/*
 * Code-behind for the setup window. The constructor fills every caption from Loc.T and copies each
 * password box into the ShellViewModel held in DataContext. It then waits for that view model to
 * be attached, after which ShowPage runs for the current page and again on every "Page" change.
 * The license RTF is loaded once the window has loaded. Window close requests and the close button
 * are both turned into the view model's CancelCommand unless AllowClose is true.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using CytaVex.Installer.Core;

namespace CytaVex.SetupUI
{
    /// <summary>
    /// Main window of the setup: license -> options -> install progress -> done/failure, plus the
    /// "already installed" maintenance page (modify / repair / update / remove) shown on a re-run.
    /// Close is only allowed once AllowClose is set; otherwise closing goes through the cancel command.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read only by OnClosingRequested. While it is false, every attempt to close the window is
        /// cancelled and handed to CancelCommand instead.
        /// </summary>
        public bool AllowClose { get; set; }

        public MainWindow()
        {
            // Must run before the text assignments below, because the named elements only exist
            // once the XAML has been loaded.
            InitializeComponent();
            // All visible text is set here from Loc.T keys rather than in the XAML, so a new or
            // renamed control needs its own line here to get localized text.
            Title = Loc.T("Title");
            EulaIntro.Text = Loc.T("EulaIntro");
            AcceptBox.Content = Loc.T("AcceptEula");
            FolderLabel.Text = Loc.T("InstallFolder");
            BrowseButton.Content = Loc.T("Browse");
            RoleLabel.Text = Loc.T("RoleTitle");
            ServerRoleRadio.Content = Loc.T("RoleServer");
            ServerRoleNote.Text = Loc.T("RoleServerNote");
            WorkstationRoleRadio.Content = Loc.T("RoleWorkstation");
            WorkstationRoleNote.Text = Loc.T("RoleWorkstationNote");
            InstallExpressRadio.Content = Loc.T("InstallLocalSql");
            NetworkServerRadio.Content = Loc.T("ServerOnNetwork");
            RemoteServerRadio.Content = Loc.T("RemoteSqlTitle");
            RemoteHostLabel.Text = Loc.T("RemoteHostLabel");
            RemotePortLabel.Text = Loc.T("RemotePortLabel");
            RemoteDatabaseLabel.Text = Loc.T("RemoteDatabaseLabel");
            RemoteLoginLabel.Text = Loc.T("Login");
            RemotePwdLabel.Text = Loc.T("Password");
            RemoteTrustBox.Content = Loc.T("RemoteTrustCert");
            RemoteAzureHintText.Text = Loc.T("RemoteAzureHint");
            RemoteTestButton.Content = Loc.T("TestConnection");
            ArmNote.Text = Loc.T("NoLocalSqlOnArm");
            InstanceLabel.Text = Loc.T("InstanceName");
            SqlAdminLoginLabel.Text = Loc.T("SqlAdminLogin");
            SqlAdminLoginNote.Text = Loc.T("SqlAdminLoginNote");
            SqlAdminLoginNoteBuiltIn.Text = Loc.T("SqlAdminLoginNoteBuiltIn");
            SaPwdLabel.Text = Loc.T("SaPassword");
            SaPwdConfirmLabel.Text = Loc.T("SaPasswordConfirm");
            DetectedLabel.Text = Loc.T("DetectedInstances");
            RefreshButton.Content = Loc.T("Refresh");
            SearchingLabel.Text = Loc.T("Searching");
            ServerLabel.Text = Loc.T("ServerName");
            SqlAuthRadio.Content = Loc.T("SqlAuth");
            WinAuthRadio.Content = Loc.T("WindowsAuth");
            LoginLabel.Text = Loc.T("Login");
            SqlPwdLabel.Text = Loc.T("Password");
            TestButton.Content = Loc.T("TestConnection");
            OllamaPageNote.Text = Loc.T("InstallOllamaNote");
            AnyDeskCheckBox.Content = Loc.T("InstallAnyDesk");
            AnyDeskNote.Text = Loc.T("InstallAnyDeskNote");
            ComponentsServerNote.Text = Loc.T("ServerAlwaysOnNote");
            OllamaSkipNote.Text = Loc.T("OllamaSkipNote");
            OllamaFolderLabel.Text = Loc.T("OllamaFolderLabel");
            BrowseOllamaButton.Content = Loc.T("Browse");
            UninstallText.Text = Loc.T("UninstallText");
            AlreadyInstalledNote.Text = Loc.T("AlreadyInstalledNote");
            UninstallActionButton.Content = Loc.T("Uninstall");
            RemoveServerComponentsCheckBox.Content = Loc.T("RemoveServerComponents");
            RemoveServerComponentsNote.Text = Loc.T("RemoveServerComponentsNote");
            RemoveLocalDataCheckBox.Content = Loc.T("RemoveLocalData");
            RemoveLocalDataNote.Text = Loc.T("RemoveLocalDataNote");
            CancelButton.Content = Loc.T("Cancel");
            BackButton.Content = Loc.T("Back");
            LaunchButton.Content = Loc.T("Launch");
            CloseButton.Content = Loc.T("Close");

            // WPF doesn't bind PasswordBox.Password (security), so push it into the view model
            // on each change.
            SaPasswordBox.PasswordChanged += (_, __) => Shell.SaPassword = SaPasswordBox.Password;
            SaPasswordConfirmBox.PasswordChanged += (_, __) => Shell.SaPasswordConfirm = SaPasswordConfirmBox.Password;
            SqlPasswordBox.PasswordChanged += (_, __) => Shell.SqlPassword = SqlPasswordBox.Password;
            RemotePasswordBox.PasswordChanged += (_, __) => Shell.RemotePassword = RemotePasswordBox.Password;

            // Nothing is shown until a view model arrives. If DataContext is set to something that
            // is not a ShellViewModel, Shell is null and the panels keep the visibility the XAML
            // gave them.
            DataContextChanged += (_, __) =>
            {
                if (Shell == null) return;
                Shell.PropertyChanged += ShellPropertyChanged;
                ShowPage(Shell.Page);
            };
            // Deferred to Loaded so the window and LicenseBox are fully built before the RTF is
            // loaded into the box.
            Loaded += (_, __) => LoadLicense();
            Closing += OnClosingRequested;
        }

        /// <summary>
        /// The as-cast yields null while DataContext is unset or of another type, which is why
        /// callers check for null or use ?. before touching it.
        /// </summary>
        private ShellViewModel Shell => DataContext as ShellViewModel;

        private void ShellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the "Page" property switches panels; every other property change from the view
            // model is ignored here.
            if (e.PropertyName == "Page") ShowPage(Shell.Page);
        }

        /// <summary>
        /// Sets each of the eleven panels independently, so a page value matches at most one panel.
        /// A value outside the listed pages collapses every panel while the button rows still
        /// follow the rules below.
        /// </summary>
        private void ShowPage(SetupPage page)
        {
            EulaPanel.Visibility = page == SetupPage.Eula ? Visibility.Visible : Visibility.Collapsed;
            OptionsPanel.Visibility = page == SetupPage.Options ? Visibility.Visible : Visibility.Collapsed;
            LocalSqlPanel.Visibility = page == SetupPage.LocalSql ? Visibility.Visible : Visibility.Collapsed;
            PickSqlPanel.Visibility = page == SetupPage.PickSql ? Visibility.Visible : Visibility.Collapsed;
            RemoteSqlPanel.Visibility = page == SetupPage.RemoteSql ? Visibility.Visible : Visibility.Collapsed;
            ComponentsPanel.Visibility = page == SetupPage.Components ? Visibility.Visible : Visibility.Collapsed;
            ProgressPanel.Visibility = page == SetupPage.Progress ? Visibility.Visible : Visibility.Collapsed;
            DonePanel.Visibility = page == SetupPage.Done ? Visibility.Visible : Visibility.Collapsed;
            FailedPanel.Visibility = page == SetupPage.Failed ? Visibility.Visible : Visibility.Collapsed;
            UninstallPanel.Visibility = page == SetupPage.Uninstall ? Visibility.Visible : Visibility.Collapsed;
            AlreadyInstalledPanel.Visibility = page == SetupPage.AlreadyInstalled ? Visibility.Visible : Visibility.Collapsed;
            // Already installed uses its own buttons (modify / repair / update / remove / close, or just close).
            bool terminal = page == SetupPage.Done || page == SetupPage.Failed || page == SetupPage.AlreadyInstalled;
            WizardButtons.Visibility = terminal ? Visibility.Collapsed : Visibility.Visible;
            DoneButtons.Visibility = terminal ? Visibility.Visible : Visibility.Collapsed;
            // Traced by case: on Progress the button is visible. On Done, Failed or
            // AlreadyInstalled it is collapsed. On every other page it is visible, so cancel stays
            // available throughout the wizard and during installation.
            CancelButton.Visibility = (terminal || page == SetupPage.Progress) ? (page == SetupPage.Progress ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible;
            // Hidden only while installing, so the progress page cannot be advanced by hand.
            NextButton.Visibility = page == SetupPage.Progress ? Visibility.Collapsed : Visibility.Visible;
        }

        private void LoadLicense()
        {
            try
            {
                // Looks for the license next to the running assembly. When GetDirectoryName
                // returns null, "." makes the lookup relative to the current directory.
                var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
                // Pick the locale-matching license file (License.rtf vs License.en.rtf), with a
                // fallback to whichever file exists.
                var path = Path.Combine(dir, "License.rtf");
                // Example: in French, License.rtf is used. Otherwise License.en.rtf is used if
                // present, falling back to License.rtf when it is missing.
                if (!Loc.French)
                {
                    var enPath = Path.Combine(dir, "License.en.rtf");
                    if (File.Exists(enPath)) path = enPath;
                }
                // With neither file present the box simply stays empty and no error is raised.
                if (!File.Exists(path)) return;
                using (var fs = File.OpenRead(path))
                {
                    // A range spanning the whole document, so Load replaces the existing content
                    // instead of appending to it.
                    var range = new TextRange(LicenseBox.Document.ContentStart, LicenseBox.Document.ContentEnd);
                    range.Load(fs, DataFormats.Rtf);
                }
            }
            catch (Exception)
            {
                // License text is best-effort.
            }
        }

        private void OnClosingRequested(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Once AllowClose is true, the close proceeds normally and nothing else happens.
            if (AllowClose) return;
            // Closing the window during the operation must go through the cancel flow.
            e.Cancel = true;
            // The window stays open after this; whatever CancelCommand does decides the next step.
            // With no view model attached, the close is just swallowed.
            Shell?.CancelCommand.Execute(null);
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held down, so other buttons are
            // filtered out rather than triggering an exception.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Does not call Close directly. It takes the same cancel path as a window close
            // request, so it behaves the same on every page.
            Shell?.CancelCommand.Execute(null);
        }
    }
}
