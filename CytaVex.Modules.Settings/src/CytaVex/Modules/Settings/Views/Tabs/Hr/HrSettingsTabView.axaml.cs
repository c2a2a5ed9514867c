/*
 * Code-behind for the Avalonia reactive view of HrSettingsTabViewModel; it only loads its XAML.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;

using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.Hr;

namespace CytaVex.Modules.Settings.Views.Tabs.Hr;

public partial class HrSettingsTabView : ReactiveUserControl<HrSettingsTabViewModel>
{
    public HrSettingsTabView()
    {
        // Named controls from the markup exist only after this call.
        InitializeComponent();
    }
}
