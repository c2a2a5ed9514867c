/*
 * Reactive view for the VAT rates tab, typed to its view model; construction only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.VatRates;

namespace CytaVex.Modules.Settings.Views.Tabs.VatRates;

public partial class VatRatesTabView : ReactiveUserControl<VatRatesTabViewModel>
{
    public VatRatesTabView()
    {
        InitializeComponent();
    }
}
