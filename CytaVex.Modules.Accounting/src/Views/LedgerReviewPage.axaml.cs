/*
 * Code-behind for the page whose data context is a LedgerReviewViewModel; the constructor only
 * calls InitializeComponent.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>The plain page of <see cref="LedgerReviewViewModel"/>.</summary>
public partial class LedgerReviewPage : ReactiveUserControl<LedgerReviewViewModel>
{
    public LedgerReviewPage()
    {
        InitializeComponent();
    }
}
