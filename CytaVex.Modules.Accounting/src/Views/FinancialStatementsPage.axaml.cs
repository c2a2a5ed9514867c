/*
 * Avalonia view typed to FinancialStatementsViewModel through ReactiveUserControl; its whole
 * layout comes from the paired XAML markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class FinancialStatementsPage : ReactiveUserControl<FinancialStatementsViewModel>
{
    /// <summary>
    /// InitializeComponent builds the controls from that markup, so it must run before any named
    /// control is used.
    /// </summary>
    public FinancialStatementsPage() => InitializeComponent();
}
