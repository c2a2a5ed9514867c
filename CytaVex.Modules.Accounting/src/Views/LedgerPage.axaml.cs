/*
 * Avalonia user control typed to LedgerViewModel through ReactiveUserControl.
 */
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class LedgerPage : ReactiveUserControl<LedgerViewModel>
{
    public LedgerPage()
    {
        // Loads the paired AXAML markup; named controls exist only after this call.
        InitializeComponent();
    }
}
