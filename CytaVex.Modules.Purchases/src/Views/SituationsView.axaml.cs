/*
 * Code-behind for an Avalonia control whose DataContext is typed as SituationsViewModel through
 * ReactiveUI's ReactiveUserControl.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class SituationsView : ReactiveUserControl<SituationsViewModel>
{
    public SituationsView()
    {
        // Loads the control's XAML layout, so it must run in the constructor before the view is
        // used.
        InitializeComponent();
    }
}
