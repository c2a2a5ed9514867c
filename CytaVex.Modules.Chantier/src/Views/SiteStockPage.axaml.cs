/*
 * Avalonia view typed to SiteStockViewModel through ReactiveUserControl; its constructor loads the
 * controls declared in the paired XAML.
 */
namespace CytaVex.Modules.Chantier.Views;

using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

public partial class SiteStockPage : ReactiveUserControl<SiteStockViewModel>
{
    public SiteStockPage()
    {
        InitializeComponent();
    }
}
