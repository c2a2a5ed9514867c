/*
 * Code-behind for the page whose data context is a ChartOfAccountsViewModel; its constructor only
 * calls InitializeComponent and adds nothing else.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>The plain page of <see cref="ChartOfAccountsViewModel"/>.</summary>
public partial class ChartOfAccountsPage : ReactiveUserControl<ChartOfAccountsViewModel>
{
    public ChartOfAccountsPage()
    {
        InitializeComponent();
    }
}
