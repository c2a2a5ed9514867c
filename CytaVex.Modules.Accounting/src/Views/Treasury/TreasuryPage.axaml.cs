/*
 * Code-behind of the treasury page, typed to TreasuryViewModel; the paired markup holds the whole
 * layout.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels.Treasury;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>The plain page of <see cref="TreasuryViewModel"/>.</summary>
public partial class TreasuryPage : ReactiveUserControl<TreasuryViewModel>
{
    public TreasuryPage()
    {
        InitializeComponent();
    }
}
