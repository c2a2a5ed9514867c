/*
 * Avalonia view whose typed ViewModel is an AddEditPriceListViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sales.ViewModels;

namespace CytaVex.Modules.Sales.Views;

public partial class AddEditPriceListView : ReactiveUserControl<AddEditPriceListViewModel>
{
    public AddEditPriceListView()
    {
        // Builds the controls declared in the paired markup.
        InitializeComponent();
    }
}
