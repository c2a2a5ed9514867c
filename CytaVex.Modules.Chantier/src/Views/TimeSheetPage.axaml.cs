/*
 * Avalonia user control whose reactive ViewModel property is typed to TimeSheetViewModel.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

public partial class TimeSheetPage : ReactiveUserControl<TimeSheetViewModel>
{
    /// <summary>
    /// Loads the paired XAML markup so its controls exist.
    /// </summary>
    public TimeSheetPage() => InitializeComponent();
}
