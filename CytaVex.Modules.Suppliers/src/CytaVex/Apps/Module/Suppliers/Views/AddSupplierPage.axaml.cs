/*
 * Avalonia view bound to AddSupplierViewModel that, once activated, connects the view model's
 * ShowDialogDelete interaction to the view model's own DoShowDeleteDialogAsync handler.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using ReactiveUI;
using System.Reactive.Concurrency;

namespace CytaVex.Apps.Module.Suppliers.Views;

public partial class AddSupplierPage : ReactiveUserControl<AddSupplierViewModel>
{
    public AddSupplierPage()
    {
        InitializeComponent();
        ViewActivation.WhenActivatedWith<AddSupplierViewModel>(this, (vm, d) =>
        {
            d(vm.ShowDialogDelete.RegisterHandler(vm.DoShowDeleteDialogAsync));
        });
    }

    /// <summary>
    /// Each read builds a fresh RoutingState, so callers never share navigation history through
    /// this property.
    /// </summary>
    public RoutingState Router => new RoutingState();
}
