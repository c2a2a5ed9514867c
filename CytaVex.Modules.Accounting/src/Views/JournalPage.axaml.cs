/*
 * Journal page view, a ReactiveUserControl whose ViewModel property is typed JournalViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class JournalPage : ReactiveUserControl<JournalViewModel>
{
    public JournalPage()
    {
        // Loads the XAML layout before any named control is used.
        InitializeComponent();
    }
}
