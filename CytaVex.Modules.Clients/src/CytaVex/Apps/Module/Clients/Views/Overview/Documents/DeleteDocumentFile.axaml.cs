/*
 * Avalonia ReactiveUI window typed to DeleteDocumentsViewModel; only the constructor that takes a
 * file sets its DataContext, building the view model from that file.
 */
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

namespace cytaVex.apps.Module.Clients.Views.Overview.Documents;

public partial class DeleteDocumentFile : ReactiveWindow<DeleteDocumentsViewModel>
{
    public DeleteDocumentFile()
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
    }

    public DeleteDocumentFile(cytaVex.Files.File getFileDto) 
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
        // Set after InitializeComponent, so the loaded XAML bindings resolve against this file's
        // view model.
        DataContext = new DeleteDocumentsViewModel(getFileDto);
    }
}
