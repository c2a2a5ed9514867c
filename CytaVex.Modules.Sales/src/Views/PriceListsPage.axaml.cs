/*
 * Avalonia view for price lists, typed to PriceListsViewModel through ReactiveUI's user control
 * base.
 */
namespace CytaVex.Modules.Sales.Views
{
    using CytaVex.Modules.Sales.ViewModels;
    
    
    /// <summary>
    /// Code-behind for PriceListsPage.
    /// </summary>
    public partial class PriceListsPage : Avalonia.ReactiveUI.ReactiveUserControl<PriceListsViewModel>
    {
        public PriceListsPage()
        {
            // Builds the control's content from its paired XAML markup.
            this.InitializeComponent();
        }
    }
}
