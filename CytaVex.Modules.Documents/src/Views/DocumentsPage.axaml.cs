/*
 * Code-behind of the documents page, typed to its view model, which just loads markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Documents.ViewModels;

namespace CytaVex.Modules.Documents.Views;

public partial class DocumentsPage : ReactiveUserControl<DocumentsViewModel>
{
    public DocumentsPage()
    {
        InitializeComponent();
    }
}
