/*
 * Code-behind for a ReactiveUI user control whose view model is NewJournalEntryViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class NewJournalEntryView : ReactiveUserControl<NewJournalEntryViewModel>
{
    /// <summary>
    /// Builds the control tree from the paired axaml markup.
    /// </summary>
    public NewJournalEntryView() =>
        InitializeComponent();
}
