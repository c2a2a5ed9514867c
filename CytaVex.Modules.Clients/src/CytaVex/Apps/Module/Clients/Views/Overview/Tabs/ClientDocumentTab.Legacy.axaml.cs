/*
 * Code-behind for the client document tab, where each row's buttons act on the `File` bound as
 * that button's `DataContext`. Delete and Edit build a dialog for the file and show it modally
 * over the desktop main window. View hands the file's `Url` to the operating system so that its
 * associated application opens it.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;
using cytaVex.apps.Module.Clients.Views.Overview.Documents;
using System.Diagnostics;
using cytaVex.Files;

namespace cytaVex.apps.Module.Clients.Views.Overview.Tabs;

public partial class ClientDocumentTab : UserControl
{
    public ClientDocumentTab()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Both casts assume the sender is a `Button` whose `DataContext` is a `File`; any other sender
    /// or data context throws `InvalidCastException` here.
    /// </summary>
    private void DeleteDocuments_Click(object sender, RoutedEventArgs e)
    {
        // Extract the associated File object
        var item = (File)((Button)sender).DataContext;

        DoShowDeleteDocumentsDialogAsync(item);
    }
    private async Task DoShowDeleteDocumentsDialogAsync(File detail)
    {
        var dialog = new DeleteDocumentFile(detail);
        var lifetime = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;

        // Without a classic desktop lifetime, such as in a single-view or browser host, there is
        // no main window to own the modal dialog, so the dialog is built but never shown.
        if (lifetime == null)
        {
            return;
        }

        // Show the dialog modally
        await dialog.ShowDialog<DeleteDocumentsViewModel>(lifetime.MainWindow);
    }
    private void EditDocuments_Click(object sender, RoutedEventArgs e)
    {
        // Extract the associated File object
        var item = (File)((Button)sender).DataContext;

        DoShowEditDocumentsDialogAsync(item);
    }
    /// <summary>
    /// Follows the same pattern as the delete dialog, but opens the edit page for the same `File`.
    /// </summary>
    private async Task DoShowEditDocumentsDialogAsync(File detail)
    {
        var dialog = new EditDocumentPage(detail);
        var lifetime = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;

        if (lifetime == null)
        {
            return;
        }

        // Show the dialog modally
        await dialog.ShowDialog<EditDocumentViewModel>(lifetime.MainWindow);
    }


    private void ViewButton_Click(object sender, RoutedEventArgs e)
    {
        // Unlike the Edit and Delete handlers, the pattern match quietly ignores a sender or data
        // context of the wrong type instead of throwing.
        if (sender is Button button && button.DataContext is File file)
        {
            string filePath = file.Url;

            // Open the file in the default app
            OpenDocument(filePath);
        }
    }

    public void OpenDocument(string filePath)
    {
        // A `Url` that is null or not an existing local path makes `Exists` return false, so
        // nothing opens and no error is reported.
        if (System.IO.File.Exists(filePath))
        {
            // Use ProcessStartInfo to launch the file with the default app
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true // The key to launching with the default app
            });
        }
    }

}
