/*
 * Reactive Avalonia window typed to DeleteDocumentsViewModel; only the File-taking constructor
 * supplies a view model, while the parameterless one leaves DataContext unset.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using cytaVex.apps.Module.Suppliers.ViewModels;
using cytaVex.Files;
using ReactiveUI;

namespace cytaVex.apps.Module.Suppliers.Views.Overview;

public partial class DeleteDocumentFile : ReactiveWindow<DeleteDocumentsViewModel>
{

    public DeleteDocumentFile()
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
    }

    public DeleteDocumentFile(File getFileDto)
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
        // The view model is built from the passed File and set as DataContext after the markup
        // loads.
        DataContext = new DeleteDocumentsViewModel(getFileDto);
    }
}
