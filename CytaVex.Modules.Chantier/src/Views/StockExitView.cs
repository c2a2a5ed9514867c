/*
 * Avalonia ReactiveUI user control whose view model is typed as StockExitViewModel.
 */
namespace CytaVex.Modules.Chantier.Views {
    using CytaVex.Modules.Chantier.ViewModels;
    using Avalonia.Markup.Xaml;
    
    
    public partial class StockExitView : Avalonia.ReactiveUI.ReactiveUserControl<StockExitViewModel> {
        
        public StockExitView() {
            // Builds the control's visual tree from its XAML markup at construction.
            InitializeComponent(true);
        }
    }
}
