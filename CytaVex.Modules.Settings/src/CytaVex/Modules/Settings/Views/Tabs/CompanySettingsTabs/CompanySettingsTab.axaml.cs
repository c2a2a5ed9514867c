/*
 * Avalonia view whose typed ViewModel is a CompanySettingsTabViewModel, through
 * ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using ReactiveUI;

namespace CytaVex.Modules.Settings.Views.Tabs.CompanySettingsTabs;

public partial class CompanySettingsTab : ReactiveUserControl<CompanySettingsTabViewModel>
{
    public CompanySettingsTab()
    {
        // Builds the controls from the paired AXAML markup, so it must run before any named
        // control is used.
        InitializeComponent();
    }

    public IScreen HostScreen { get; }
}
