/*
 * Avalonia user control whose ReactiveUI view model is RentsViewModel; its constructor just loads
 * the markup.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;
public partial class RentsPage : ReactiveUserControl<RentsViewModel>
{
    public RentsPage()
    {
        // Loads the paired AXAML markup, so its named controls exist only after this call.
        InitializeComponent();
    }
}
