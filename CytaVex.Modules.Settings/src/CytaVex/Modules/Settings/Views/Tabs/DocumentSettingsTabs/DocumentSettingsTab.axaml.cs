/*
 * Code-behind for a document settings tab that turns button clicks into modal dialogs and opens
 * stored files. Each row button's DataContext supplies the File it acts on. Edit, delete and
 * upload each build a dialog window and show it modally over the desktop main window. Viewing
 * hands the file's path to the operating system shell, but only when that path names an existing
 * file.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using Avalonia.Interactivity;
using cytaVex.apps.MVVM;
using cytaVex.apps.MVVM.Interfaces;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.Documents;
using cytaVex.Modules.Settings.Views.Tabs.AddDocuments;
using cytaVex.apps.Module.Clients.Views.Overview.Documents;
using cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;
using Splat;
using cytaVex.Files;
using System.Diagnostics;

namespace cytaVex.Modules.Settings.Views.Tabs.DocumentSettingsTabs;

public partial class DocumentSettingsTab : ReactiveUserControl<DocumentsViewModel>
{
    private DocumentsViewModel vm;
    public DocumentSettingsTab()
    {
        InitializeComponent();
        ViewModel = DataContext as DocumentsViewModel;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // vm follows every DataContext change and becomes null when the new context is not a
        // DocumentsViewModel.
        vm = DataContext as DocumentsViewModel;
    }
    private void DeleteDocuments_Click(object sender, RoutedEventArgs e)
    {
        // The hard casts throw InvalidCastException if the sender is not a Button or its
        // DataContext is not a File.
        var detail = (File)((Button)sender).DataContext;
        DoShowDeleteDocumentsDialogAsync(detail);
    }
    private void EditDocuments_Click(object sender, RoutedEventArgs e)
    {
        var detail = (File)((Button)sender).DataContext;

        DoShowEditDocumentsDialogAsync(detail);
    }
    private async Task DoShowEditDocumentsDialogAsync(File detail)
    {
        var dialog = new EditDocumentPage(detail);
        // Under a non-desktop lifetime the dialog is created but never shown, and the method just
        // returns.
        if (Application.Current.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        // The await lasts until the dialog closes, and its result is discarded.
        await dialog.ShowDialog<EditDocumentViewModel>(desktop.MainWindow);
    }
    private async void uploadDoc_Click(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;

        await DoShowUploadDocDialogAsync();
    }
    private async Task DoShowUploadDocDialogAsync()
    {

        var dialog = new AddDocumentPage();
        if (Application.Current.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        await dialog.ShowDialog<DocumentsViewModel>(desktop.MainWindow);

    }
    private async Task DoShowDeleteDocumentsDialogAsync(File detail)
    {
        var dialog = new DeleteDocumentFile(detail);
        if (Application.Current.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        await dialog.ShowDialog<DeleteDocumentsViewModel>(desktop.MainWindow);
    }

    private void ViewButton_Click(object sender, RoutedEventArgs e)
    {
        // Unlike the edit and delete handlers, these pattern checks return quietly on an
        // unexpected sender or context.
        if (sender is not Button button)
            return;

        if (button.DataContext is not File file)
            return;

        string path = file.Url;
        OpenDocument(path);
    }

    public void OpenDocument(string filePath)
    {

        // File.Exists is false for a null, empty or web-style path, so such a Url opens nothing.
        if (System.IO.File.Exists(filePath))
        {
            // UseShellExecute lets the OS open the file with its default associated application
            // rather than running it directly.
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
    }


}
