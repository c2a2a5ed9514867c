/*
 * Avalonia user control that displays a FiscalYearCloseViewModel through ReactiveUserControl's
 * typed ViewModel property.
 */
using Avalonia;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class FiscalYearClosePage : ReactiveUserControl<FiscalYearCloseViewModel>
{
    public FiscalYearClosePage()
    {
        // Loads the paired XAML markup, so named controls exist only after this call.
        InitializeComponent();
    }
}
