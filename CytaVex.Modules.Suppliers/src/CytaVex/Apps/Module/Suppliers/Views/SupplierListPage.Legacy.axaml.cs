/*
 * Code-behind for the supplier list view, which ties the view model's delete-confirmation
 * interaction to its dialog handler while the view is active.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.Module.Suppliers.ViewModels;
using ReactiveUI;

namespace cytaVex.apps.Module.Suppliers.Views;

public partial class SupplierListPage : ReactiveUserControl<SupplierListViewModel>
{
    public SupplierListPage()
    {
        this.InitializeComponent();
        
        // Passing the registration to d disposes it on deactivation, so each activation attaches
        // exactly one delete-dialog handler.
        this.WhenActivated(d => d(ViewModel.ShowDialogDelete.RegisterHandler(ViewModel.DoShowDeleteDialogAsync)));
    }
    
}
