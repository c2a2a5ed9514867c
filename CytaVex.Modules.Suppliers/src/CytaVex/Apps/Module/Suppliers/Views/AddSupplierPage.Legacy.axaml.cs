/*
 * Avalonia ReactiveUI user control whose view model type is AddSupplierViewModel.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.apps.Module.Suppliers.ViewModels;

namespace cytaVex.apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
    public AddSupplierPage() => InitializeComponent();
    /// <summary>
    /// Expression-bodied, so every read of Router creates a separate new RoutingState.
    /// </summary>
    public RoutingState Router => new();
}
