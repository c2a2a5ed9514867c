using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

/// <summary>Pays an owner part or all of the net rents due to them.</summary>
public partial class PayoutOwnerView : ReactiveUserControl<PayoutOwnerViewModel>
{
    public PayoutOwnerView()
    {
        InitializeComponent();
    }
}
