/*
 * Reactive Avalonia view for the company settings tab, typed to CompanySettingsTabViewModel, which
 * loads its markup when constructed.
 */
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

namespace cytaVex.Modules.Settings.Views.Tabs.CompanySettingsTabs;

public partial class CompanySettingsTab : ReactiveUserControl<CompanySettingsTabViewModel>
{
    public CompanySettingsTab()
    {
        // Builds the child controls from the paired markup file.
        this.InitializeComponent();
    }

    public IScreen HostScreen { get; }
}
