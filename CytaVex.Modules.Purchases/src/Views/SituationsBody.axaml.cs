/*
 * Avalonia view whose ViewModel is typed as SituationsViewModel via ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class SituationsBody : ReactiveUserControl<SituationsViewModel>
{
    /// <summary>
    /// Loads the paired XAML layout into this control.
    /// </summary>
    public SituationsBody() => InitializeComponent();
}
