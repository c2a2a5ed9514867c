/*
 * Reactive view for creating a company document, typed to its view model; construction only loads
 * its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

public partial class NewCompanyDocumentView : ReactiveUserControl<NewCompanyDocumentViewModel>
{
    public NewCompanyDocumentView()
    {
        InitializeComponent();
    }
}
