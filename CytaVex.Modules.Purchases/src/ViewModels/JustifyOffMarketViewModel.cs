/*
 * Records a justification reason for an unattached invoice through the reconciliation service,
 * inside a sliding panel. Confirm sends the invoice id and reason, then closes the panel only if
 * the call succeeds. If the call fails, the panel stays open and shows the exception message.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Justification d'une facture exceptionnelle (rapprochement facture ↔
/// bon) : motif libellé et horodaté dans les notes du fournisseur, qui
/// sort du tableau de bord fiscal.
/// </summary>
public class JustifyOffMarketViewModel : ViewModelBase
{
    private readonly IInvoiceReconciliationAppService _reconciliation;
    private readonly UnattachedInvoiceDto _invoice;

    public JustifyOffMarketViewModel(
        IInvoiceReconciliationAppService reconciliation,
        UnattachedInvoiceDto invoice)
    {
        _reconciliation = reconciliation;
        _invoice = invoice;
        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<JustifyOffMarketViewModel>());
    }

    /// <summary>
    /// The amount uses the N2 format, so it shows two decimals with the current culture's
    /// separators, e.g. 1234.5 as "1,234.50".
    /// </summary>
    public string InvoiceLabel => $"{_invoice.SupplierName} — {_invoice.TotalInclTax:N2} DA";

    [Reactive] public string Reason { get; set; } = string.Empty;

    [Reactive] public string Error { get; set; } = string.Empty;
    /// <summary>
    /// Computed from Error rather than reactive, so changes must be signalled by hand.
    /// </summary>
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        try
        {
            await _reconciliation.JustifyOffMarketAsync(_invoice.InvoiceId, Reason);
            // Reached only when the service call returned without throwing.
            SlidingContentService.Instance.CloseSlidingContent<JustifyOffMarketViewModel>(this);
        }
        catch (Exception exception)
        {
            Error = exception.Message;
            // HasError has no change notification of its own, so the view learns of the new
            // message only through this call.
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
