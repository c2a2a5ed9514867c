/*
 * Avalonia user control that loads its markup and serves as a ReactiveUI routing screen.
 */
using Avalonia.Controls;
using ReactiveUI;

namespace CytaVex.Modules.Cashier.Views;

public partial class FilterCashierFields : UserControl, IScreen
{
    public FilterCashierFields()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each read of Router constructs a new RoutingState.
    /// </summary>
    public RoutingState Router => new RoutingState();
}
