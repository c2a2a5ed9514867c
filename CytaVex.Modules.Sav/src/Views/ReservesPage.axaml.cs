/*
 * Reactive Avalonia page whose view model type is ReservesViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

public partial class ReservesPage : ReactiveUserControl<ReservesViewModel>
{
    /// <summary>
    /// Component setup consists solely of the BuildLayout call.
    /// </summary>
    private void InitializeComponent()
        => BuildLayout();
}
