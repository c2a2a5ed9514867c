using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.MVVM.Helpers;

namespace CytaVex.Apps.Module.Suppliers.Views;

/// <summary>
/// Listing page for suppliers, shown either as cards or as a table.
/// </summary>
public partial class SupplierListPage : ReactiveUserControl<SupplierListViewModel>
{
    public SupplierListPage()
    {
        InitializeComponent();

        ViewActivation.WhenActivatedWith<SupplierListViewModel>(this, (vm, d) =>
        {
            // The handler is registered only while the page is active; with no handler registered,
            // the delete interaction throws.
            d(vm.ShowDialogDelete.RegisterHandler(vm.DoShowDeleteDialogAsync));
        });
    }
}
