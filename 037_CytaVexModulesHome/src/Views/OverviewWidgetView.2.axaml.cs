using Avalonia.ReactiveUI;
using CytaVex.Modules.Home.ViewModels;

namespace CytaVex.Modules.Home.Views;

public partial class OverviewWidgetView : ReactiveUserControl<OverviewWidgetViewModel>
{
    public OverviewWidgetView()
    {
        // Loads the markup; named controls in it exist only after this call.
        InitializeComponent();
    }
}
