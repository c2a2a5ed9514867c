using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class CashFlowForecastPage : ReactiveUserControl<CashFlowForecastViewModel>
{
    public CashFlowForecastPage()
    {
        // Loads the AXAML layout; must run before any named control is used.
        InitializeComponent();
        // Each bucket's lines show under its row once the bucket is expanded.
        BucketsGrid.RowDetailsTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<CashFlowBucketRow>((_, _) => BuildLinesGrid());
    }
}
