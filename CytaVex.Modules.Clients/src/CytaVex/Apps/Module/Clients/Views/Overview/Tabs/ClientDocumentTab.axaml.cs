/*
 * Code-behind for a client documents tab, where each row's buttons take the clicked control's
 * DataContext as a File. Delete asks for confirmation, edit opens an edit panel through the
 * sliding content service, and view opens the file through the files service. After a confirmed
 * delete or a non-null edit result, the tab's view model is re-initialized to reload the list.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;
using File = CytaVex.Files.File;
using CytaVex.Files;
using CytaVex.Apps.MVVM.Services.Data;

namespace CytaVex.Apps.Module.Clients.Views.Overview.Tabs;

public partial class ClientDocumentTab : UserControl
{

    public ClientDocumentTab()
    {
        InitializeComponent();
    }

    private void DeleteDocuments_Click(object sender, RoutedEventArgs e)
    {
        var button = (Control)sender;
        // The cast throws if the row's DataContext is not a File, unlike ViewButton_Click, which
        // returns quietly.
        var data = (File)button.DataContext;

        // The task is not awaited, so the click handler returns while the dialog is still open.
        DoShowDeleteDocumentsDialogAsync(data);

    }


    private async Task DoShowDeleteDocumentsDialogAsync(File detail)
    {
        var deleted = await DocumentDeletion
            .ConfirmAndDeleteAsync(detail, null);

        if (!deleted)
            return;

        // The reload happens only when the DataContext is the tab's view model.
        if (this.DataContext is ClientDocumentTabViewModel cvm)
        {
            await cvm.InitializeAsync(); // reload
        }
    }

    private void EditDocuments_Click(object sender, RoutedEventArgs e)
    {
            var button = (Control)sender;
            var data = (File)button.DataContext;

            DoShowEditDocumentsDialogAsync(data);
    }


    private async Task DoShowEditDocumentsDialogAsync(File detail)
    {
        var vm = new AddEditDocumentViewModel(detail);

        var updatedDetail =
             await SlidingContentService.Instance
                .OpenSlidingContentAsync<AddEditDocumentViewModel>(vm);

        // A null result means the panel closed without a saved change, so no reload is done.
        if (updatedDetail is not null)
        {
            if (this.DataContext is ClientDocumentTabViewModel dvm)
            {
                await dvm.InitializeAsync(); // reload
            }
        }

    }

    private void ViewButton_Click(object? sender, RoutedEventArgs e)
    {

        if (sender is not Control button)
            return;

        if (button.DataContext is not File data)
            return;
        // Opened as Paramètres → Documents opens it: from the shared store, a copy on this
        // machine, or its stored bytes (an uploaded document has no Url).
        _ = ApplicationServiceProvider.CreatePerCallService<IFilesService>().OpenFileById(data.Id);
        }

        public void OpenDocument(string filePath)
        {
            // A path that does not exist does nothing; an existing one opens in the shell's
            // default application.
            if (System.IO.File.Exists(filePath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
        }

    } 
