/*
 * Avalonia user control for a settings tab that casts its data context to view-model types when
 * built and again whenever the context changes.
 */
using System;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;

namespace CytaVex.Modules.Settings.Views.Tabs.UserSettingsTabs;

/// <summary>
/// Interaction logic for UserSettingTab.axaml
/// </summary>
public partial class UserSettingTab : ReactiveUserControl<UserSettingsTabViewModel>
{
    private SettingsViewModel vm;

    public UserSettingTab()
    {
        InitializeComponent();
        // The cast yields null when the context is not a UserSettingsTabViewModel.
        ViewModel = DataContext as UserSettingsTabViewModel;
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Reassigned on each context change, becoming null for other types.
        vm = DataContext as SettingsViewModel;
    }
}
