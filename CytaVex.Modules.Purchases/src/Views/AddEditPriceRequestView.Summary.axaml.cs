using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>Inline-Erfassung eines Angebots (Lieferant + Einzelpreis + MwSt.) zu einer Position.</summary>
public partial class AddEditPriceRequestView : ReactiveUserControl<AddEditPriceRequestViewModel>
{
}
