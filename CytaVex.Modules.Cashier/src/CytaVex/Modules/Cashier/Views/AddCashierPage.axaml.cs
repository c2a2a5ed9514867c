/*
 * Code-behind for the add-cashier view: while the view is active it serves the view model's
 * delete-confirmation dialog, opens the client and supplier search popups when their text boxes
 * are clicked, closes each popup once a result is picked, and closes the sliding panel on request.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modules.Cashier.ViewModels;
using ReactiveUI;
using System.Reactive;


namespace CytaVex.Modules.Cashier.Views;

public partial class AddCashierPage : ReactiveUserControl<AddCashierViewModel>
{
    public AddCashierPage()
    {
        InitializeComponent();

        ViewActivation.WhenActivatedWith<AddCashierViewModel>(this, (vm, d) =>
        {
            // The registration from RegisterHandler is handed to d, tying it to this activation.
            d(vm.ShowDialogDelete.RegisterHandler(vm.DoShowDeleteDialogAsync));
        });

    }

    private void OnSearchedClientSelectClick(object? sender, RoutedEventArgs e)
    {
        SearchClientPopup.Close();
    }

    private void SearchClientTextBoxPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Returns early so clicking while the popup is already showing does nothing.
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

    private void SearchSupplierTextBoxPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (SearchSupplierPopup.IsOpen)
        {
            return;
        }
        SearchSupplierPopup.Open();
    }

    private void CloseView(object sender, RoutedEventArgs e)
    {
        // Targets the sliding content by the AddCashierViewModel type argument.
        SlidingContentService.Instance.CloseSlidingContent<AddCashierViewModel>(null);

    }
}
