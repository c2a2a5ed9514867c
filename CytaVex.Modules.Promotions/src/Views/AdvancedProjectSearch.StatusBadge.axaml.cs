/*
 * Code-behind for a partial Avalonia control whose view model is AdvancedProjectSearchViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Promotions.ViewModels;

namespace CytaVex.Modules.Promotions.Views;

public partial class AdvancedProjectSearch : ReactiveUserControl<AdvancedProjectSearchViewModel>
{
    public AdvancedProjectSearch()
    {
        // Builds the control from its markup.
        InitializeComponent();
    }
}
