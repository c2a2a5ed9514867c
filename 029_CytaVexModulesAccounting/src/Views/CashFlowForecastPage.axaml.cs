using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class CashFlowForecastPage : ReactiveUserControl<CashFlowForecastViewModel>
{
    public CashFlowForecastPage()
    {
        // Loads the AXAML layout; must run before any named control is used.
        InitializeComponent();
    }
}
