/*
 * Code-behind for a page that adds a cashier: it binds the delete-dialog interaction while the
 * page is active, opens and closes the client and supplier search popups, and closes the sliding
 * panel that hosts it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Cashier.ViewModels;
using cytaVex.apps.MVVM.Controls.Utilities;
using cytaVex.apps.MVVM.Services.Data;
using Splat;
using System.Reactive.Linq;

namespace cytaVex.Modules.Cashier.Views;

public partial class AddCashierPage : ReactiveUserControl<AddCashierViewModel>
{
    public AddCashierPage()
    {
        InitializeComponent();
        
        // The registration is disposed through d when the page deactivates, so the handler does
        // not outlive the active view; ViewModel must already be set at activation.
        this.WhenActivated(d => d(ViewModel!.ShowDialogDelete.RegisterHandler(ViewModel.DoShowDeleteDialogAsync)));
    }
    
    private void OnSearchedClientSelectClick(object? sender, RoutedEventArgs e)
    {
        SearchClientPopup.Close();
    }
    
    private void SearchClientTextBoxPointerReleased(object sender, PointerReleasedEventArgs e)
    {
        // Returning early keeps repeated releases on the text box from reopening a popup that is
        // already open.
        if (SearchClientPopup.IsOpen)
        {
            return;
        }
        
        SearchClientPopup.Open();
    }
    
    private void OnSearchedSupplierSelectClick(object? sender, RoutedEventArgs e)
    {
        SearchSupplierPopup.Close();
    }
    
    private void SearchSupplierTextBoxPointerReleased(object sender, PointerReleasedEventArgs e)
    {
        if (SearchSupplierPopup.IsOpen)
        {
            return;
        }
        
        SearchSupplierPopup.Open();
    }
    
    private void CloseView(object? sender, RoutedEventArgs e)
    {
        // The sliding content to close is chosen by the view model type, not by this control
        // instance.
        SlidingContentService.Instance.CloseSlidingContent<AddCashierViewModel>();
    }
}
