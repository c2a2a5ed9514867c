/*
 * Code-behind of the lease inspection panel, bound to LeaseInspectionPanelViewModel, that only
 * loads its markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeaseInspectionPanelView : ReactiveUserControl<LeaseInspectionPanelViewModel>
{
    public LeaseInspectionPanelView()
    {
        InitializeComponent();
    }
}
