/*
 * Avalonia view whose base class types its ViewModel as StockEntryViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views
{
    public partial class StockEntryView : ReactiveUserControl<StockEntryViewModel>
    {
        public StockEntryView()
        {
            // Loads the paired AXAML markup into this control.
            InitializeComponent();
        }
    }
}
