/*
 * Code-behind for a ReactiveUI user control whose view model is SalesSettingsTabViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.SalesSettings;

namespace CytaVex.Modules.Settings.Views.Tabs.SalesSettings;

public partial class SalesSettingsTabView : ReactiveUserControl<SalesSettingsTabViewModel>
{
    public SalesSettingsTabView()
    {
        // Loads the paired XAML markup; child controls exist only after this call.
        this.InitializeComponent();
    }
}
