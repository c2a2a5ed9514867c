/*
 * Hosts the settings tabs and passes a SettingsViewModel's child view models to them. Whenever the
 * control's DataContext changes, it re-reads the view model and gives each named tab its matching
 * child view model.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Settings.ViewModels;
using ReactiveUI;
using cytaVex.Modules.Settings.Views.Tabs;

namespace cytaVex.Modules.Settings.Views;

public partial class SettingsPage:ReactiveUserControl<SettingsViewModel>
{
    private SettingsViewModel _settingsViewModel;
    public SettingsPage()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
        });
        _settingsViewModel = DataContext as SettingsViewModel;
    }
    
    public RoutingState Router => new RoutingState();
    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Casting with as gives null for any other DataContext type, so the null-conditional reads
        // below then clear all six tabs' contexts instead of throwing.
        _settingsViewModel = DataContext as SettingsViewModel;
        SettingTab.DataContext = _settingsViewModel?.SettingTabViewModel;
        CompanySettingsTab.DataContext = _settingsViewModel?.CompanySettingsTabViewModel;
        DocumentSettingsTab.DataContext = _settingsViewModel?.DocumentsViewModel;
        UserTab.DataContext = _settingsViewModel?.UserTabViewModel;
        UserSettingTab.DataContext = _settingsViewModel?.UserSettingsTabViewModel;
        LogsTabs.DataContext = _settingsViewModel?.LogsViewModel;
    }

    
}
