using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

public partial class ReservesPage : ReactiveUserControl<ReservesViewModel>
{
    public ReservesPage()
    {
        // Loads the layout from AXAML; must run before controls are accessed.
        InitializeComponent();
    }
}
