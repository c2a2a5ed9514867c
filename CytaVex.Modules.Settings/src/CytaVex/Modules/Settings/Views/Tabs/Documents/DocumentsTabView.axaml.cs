/*
 * Code-behind for a documents settings tab, where each button acts on the File bound to the
 * clicked control, except upload. Edit and upload open an AddEditDocumentViewModel through the
 * sliding content service, and delete goes through a confirm-and-delete helper. A non-null dialog
 * result or a confirmed delete makes the tab's view model reload its list with GetAllDocuments.
 * The vm field follows DataContext changes, and viewing opens the file's Url with the shell only
 * when that path exists.
 */
using CytaVex.Files;
using File = CytaVex.Files.File;
using CytaVex.Modules.Settings.ViewModels.Tabs.Documents;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using Avalonia;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Enums;

namespace CytaVex.Modules.Settings.Views.Tabs.Documents;

public partial class DocumentsTabView : ReactiveUserControl<DocumentsTabViewModel>
{
    private DocumentsTabViewModel? vm;

    public DocumentsTabView()
    {
        InitializeComponent();

        // If DataContext is not a DocumentsTabViewModel at this point, ViewModel is set to null;
        // the vm field is filled separately in OnDataContextChanged.
        ViewModel = DataContext as DocumentsTabViewModel;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        vm = DataContext as DocumentsTabViewModel;
    }


    private void DeleteDocuments_Click(object sender, RoutedEventArgs e)
    {
        var button = (Control)sender;
        var user = (File)button.DataContext!;
        // The returned task is discarded, so this handler returns before the confirmation and
        // delete finish.
        _ = DoShowDeleteDocumentsDialogAsync(user);
    }

    private void EditDocuments_Click(object sender, RoutedEventArgs e)
    {
        var button = (Control)sender;
        var user = (File)button.DataContext!;
        _ = DoShowEditDocumentsDialogAsync(user);
    }

    private async Task DoShowEditDocumentsDialogAsync(File detail)
    {
        var vmAdd = new AddEditDocumentViewModel(detail);
        var dialog = await SlidingContentService.Instance.OpenSlidingContentAsync(vmAdd);
        // A null result counts as no change, so the list reloads only when content came back and a
        // view model is known.
        if (dialog != null && vm != null)
        {
            await vm.GetAllDocuments();
        }
    }
    private async void uploadDoc_Click(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender!;
        await DoShowUploadDocDialogAsync();
    }

    private async Task DoShowUploadDocDialogAsync()
    {
        var vmAdd = new AddEditDocumentViewModel(Module.Settings, null);
        var dialog = await SlidingContentService.Instance.OpenSlidingContentAsync(vmAdd);
        if (dialog != null && vm != null)
        {
            await vm.GetAllDocuments();
        }
    }
    
    private async Task DoShowDeleteDocumentsDialogAsync(File detail)
    {
        var deleted = await DocumentDeletion.ConfirmAndDeleteAsync(detail);
        if (!deleted)
        {
            return;
        }
        
        // DataContext is read again here so a completed delete still refreshes the list when vm
        // was never set.
        if (vm == null)
        {
            vm = DataContext as DocumentsTabViewModel;
        }
        
        if (vm != null)
        {
            await vm.GetAllDocuments();
        }
    }

    private void ViewButton_Click(object? sender, RoutedEventArgs e)
    {

        if (sender is not Control button)
            return;
        if (button.DataContext is not File file)
            return;

        var filePath = file.Url;
        OpenDocument(filePath);

    }

    public void OpenDocument(string filePath)
    {
        // A path that does not exist on disk does nothing and shows no message.
        if (System.IO.File.Exists(filePath))
        {
            // UseShellExecute hands the path to the operating system, which opens it with the
            // application associated with the file.
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
    }
}
