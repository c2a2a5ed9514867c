using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings;

/// <summary>
/// Vue AXAML.cs de ParkingView (détail Parking).
/// </summary>
public partial class ParkingView : ReactiveUserControl<ParkingViewModel>
{
    public ParkingView()
    {
        // Loads the AXAML-defined controls; must run before any named control or binding is used.
        InitializeComponent();
    }
}
