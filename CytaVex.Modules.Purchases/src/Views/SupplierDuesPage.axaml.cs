using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Supplier dues list with totals and aged balances.
/// </summary>
public partial class SupplierDuesPage : ReactiveUserControl<SupplierDuesViewModel>
{
    /// <summary>
    /// Row actions bind through this control's DataContext, which must be a SupplierDuesViewModel.
    /// </summary>
    public SupplierDuesPage() => InitializeComponent();
}
