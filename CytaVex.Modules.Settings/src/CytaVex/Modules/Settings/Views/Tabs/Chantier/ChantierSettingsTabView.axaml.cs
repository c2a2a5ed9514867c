/*
 * Reactive view for the Chantier settings tab, typed to its view model; construction only loads
 * its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Chantier;

namespace CytaVex.Modules.Settings.Views.Tabs.Chantier;

public partial class ChantierSettingsTabView : ReactiveUserControl<ChantierSettingsTabViewModel>
{
    public ChantierSettingsTabView()
    {
        InitializeComponent();
    }
}
