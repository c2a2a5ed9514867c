/*
 * Loads the work situations reconciled against one purchase invoice and shows their linked total
 * beside the invoice total. The constructor starts the load without awaiting it, so Situations and
 * LinkedText fill in later. A failed load only sets LoadErrorText, and the close command shuts the
 * sliding panel.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>The purchase invoice whose reconciled situations are shown.</summary>
public sealed record InvoiceSituationsContext(Guid InvoiceId, string Label, decimal TotalInclTax);

/// <summary>The work situations reconciled against one purchase invoice, with the amounts linked.</summary>
public class InvoiceSituationsViewModel : ViewModelBase
{
    public InvoiceSituationsViewModel(IInvoiceReconciliationAppService reconciliation, InvoiceSituationsContext context)
    {
        Context = context;
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<InvoiceSituationsViewModel>(null));
        // The load runs in the background; the constructor returns before the situations arrive.
        _ = LoadAsync(reconciliation);
    }

    public InvoiceSituationsContext Context { get; }
    public string TotalText => Money.Exact(Context.TotalInclTax);
    [Reactive] public List<ReconciledSituationDto> Situations { get; set; } = [];
    [Reactive] public string LinkedText { get; set; } = string.Empty;
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task LoadAsync(IInvoiceReconciliationAppService reconciliation)
    {
        try
        {
            Situations = await reconciliation.GetReconciledSituationsAsync(Context.InvoiceId);
            // LinkedText is computed only after Situations is set, so it always matches the shown
            // list; an empty list gives a zero total.
            LinkedText = Money.Exact(Situations.Sum(s => s.LinkedAmount));
        }
        catch (Exception ex)
        {
            LoadErrorText = ex.Message;
        }
    }
}
