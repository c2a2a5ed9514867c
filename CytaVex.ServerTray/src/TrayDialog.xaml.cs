/*
 * Replaces the system message box with a themed modal window that callers reach only through two
 * static factories, since the constructor is private. Tell shows a single Close button and
 * collapses the second one. Ask shows Yes and No and returns whether Yes was chosen.
 */
using System.Windows;
using System.Windows.Input;
using CytaVex.Installer.Core;

namespace CytaVex.ServerTray
{
    /// <summary>
    /// A small in-palette confirmation or message, in place of the system message box.
    /// </summary>
    public partial class TrayDialog : Window
    {
        private TrayDialog()
        {
            InitializeComponent();
            // Escape closes it without confirming.
            PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
        }

        internal static void Tell(string caption, string message)
        {
            new TrayDialog
            {
                CaptionText = { Text = caption },
                MessageText = { Text = message },
                ConfirmButton = { Content = Loc.T("Close") },
                DismissButton = { Visibility = Visibility.Collapsed }
            }.ShowDialog();
        }

        internal static bool Ask(string caption, string message)
        {
            var dialog = new TrayDialog
            {
                CaptionText = { Text = caption },
                MessageText = { Text = message },
                ConfirmButton = { Content = Loc.T("Yes") },
                DismissButton = { Content = Loc.T("No") }
            };
            dialog.ShowDialog();
            // Closing with Escape leaves DialogResult null, so it counts as No, the same as the No
            // button.
            return dialog.DialogResult == true;
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog also closes it, so neither
        /// handler calls Close.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e) { DialogResult = true; }
        private void Dismiss_Click(object sender, RoutedEventArgs e) { DialogResult = false; }
    }
}
