/*
 * Shows a remote-support code in a modal window with localized labels and lets the user copy it.
 * The code is kept in a field so the copy handler copies exactly the text on display.
 */
using System.Windows;
using System.Windows.Input;
using CytaVex.Installer.Core;

namespace CytaVex.ServerTray
{
    /// <summary>
    /// The remote-support code, shown large and copyable.
    /// </summary>
    public partial class SupportCodeWindow : Window
    {
        private readonly string _code;

        internal SupportCodeWindow(string code)
        {
            InitializeComponent();
            _code = code;

            CaptionText.Text = Loc.T("TrayRemoteSupportCaption");
            IntroText.Text = Loc.T("SupportCodeIntro");
            CodeText.Text = code;
            CopyButton.Content = Loc.T("Copy");
            CloseButton.Content = Loc.T("Close");

            PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // The label changes to the copied text only after SetText returns; if the clipboard
            // call throws, the button keeps its label.
            try { Clipboard.SetText(_code); CopyButton.Content = Loc.T("Copied"); } catch { }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
