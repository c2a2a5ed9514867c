/*
 * Avalonia view typed to ReserveDetailViewModel, loading its XAML layout when constructed.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

public partial class ReserveDetailView : ReactiveUserControl<ReserveDetailViewModel>
{
    public ReserveDetailView()
    {
        // Loads the paired AXAML markup and creates its controls.
        InitializeComponent();
    }
}
