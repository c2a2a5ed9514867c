/*
 * Reactive view for the companies manager tab, typed to its view model; construction only loads
 * its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

namespace CytaVex.Modules.Settings.Views.Tabs.CompaniesManager;

public partial class CompaniesManagerTabView : ReactiveUserControl<CompaniesManagerTabViewModel>
{
    public CompaniesManagerTabView()
    {
        InitializeComponent();
    }
}
