/*
 * Reactive view for adding or editing a unit, typed to its view model; construction only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Setting;

namespace CytaVex.Modules.Settings.Views.Tabs.SettingTabs;

public partial class AddEditUnitView : ReactiveUserControl<AddEditUnitViewModel>
{
    public AddEditUnitView()
    {
        InitializeComponent();
    }
}
