/*
 * Builds the view control, typed to InvoiceOverviewViewModel through ReactiveUserControl.
 */
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Accounting.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Accounting.Views;

public partial class InvoiceOverviewView : ReactiveUserControl<InvoiceOverviewViewModel>
{
    /// <summary>
    /// Loads the control's markup before any of its named child elements are used.
    /// </summary>
    public InvoiceOverviewView() => InitializeComponent();
}
