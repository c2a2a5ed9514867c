/*
 * Avalonia code-behind for a reactive control typed to DayJournalPanelViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Cashier.ViewModels;

namespace CytaVex.Modules.Cashier.Views;

public partial class DayJournalPanelView : ReactiveUserControl<DayJournalPanelViewModel>
{
    public DayJournalPanelView()
    {
        // Loads the paired markup and builds its controls.
        InitializeComponent();
    }
}
