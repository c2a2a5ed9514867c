/*
 * Avalonia control bound to SupplierOverviewTabViewModel; the constructor builds its layout from
 * the paired XAML.
 */
using Avalonia.ReactiveUI;
using cytaVex.apps.Module.Suppliers.ViewModels.Overview;
using ReactiveUI;

namespace cytaVex.apps.Module.Suppliers.Views.Overview;

public partial class SupplierOverviewTab : ReactiveUserControl<SupplierOverviewTabViewModel>
{
    public SupplierOverviewTab()
    {
        // Must run first so the XAML-defined controls exist.
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
        });
    }
}
