/*
 * Avalonia view typed to LeavesViewModel through ReactiveUserControl.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Hr.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Hr.Views;

public partial class LeavesPage : ReactiveUserControl<LeavesViewModel>
{
    public LeavesPage()
    {
        // Loads the paired XAML markup.
        InitializeComponent();
    }
}
