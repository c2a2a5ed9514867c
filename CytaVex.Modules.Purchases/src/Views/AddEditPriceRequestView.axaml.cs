/*
 * Avalonia view typed to AddEditPriceRequestViewModel, which ReactiveUserControl exposes as its
 * ViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class AddEditPriceRequestView : ReactiveUserControl<AddEditPriceRequestViewModel>
{
    public AddEditPriceRequestView()
    {
        // Loads the paired AXAML markup that builds this control's content.
        InitializeComponent();
    }
}
