using CytaVex.Authorization;
using CytaVex.Domain;
using CytaVex.MultiTenancy;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

/// <summary>
/// Contract for matching supplier invoices to purchase orders and situations.
/// </summary>
public interface IInvoiceReconciliationAppService
{
    /// <summary>
    /// The invoice amount is passed in separately from the order id, so the panel is built for that
    /// amount; a saved invoice's own credits of the situations are not counted as already billed.
    /// </summary>
    Task<ReconciliationPanelDto> GetPanelAsync(Guid purchaseOrderId, decimal invoiceAmount, Guid? invoiceId = null);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<IssueReconciledResultDto> IssueReconciledAsync(Guid invoiceId);

    /// <summary>
    /// No permission attribute; generating the invoice from these situations requires Update.
    /// </summary>
    Task<List<BillableSituationDto>> GetBillableSituationsAsync(Guid purchaseOrderId);

    /// <summary>
    /// Returns the id of the generated invoice.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<Guid> GenerateInvoiceFromSituationsAsync(Guid purchaseOrderId);

    /// <summary>Applies the outcome of an issue approval decision.</summary>
    Task ApplyIssueDecisionAsync(Guid invoiceId, bool approved);

    /// <summary>Unattached invoices — the inbox.</summary>
    Task<List<UnattachedInvoiceDto>> GetUnattachedAsync();

    /// <summary>
    /// The unattached invoices, one page.
    /// </summary>
    /// <param name="input">The page request, filters and sorting.</param>
    /// <returns>The requested page.</returns>
    Task<PagedResultDto<UnattachedInvoiceDto>> GetUnattachedPagedAsync(PagedUnattachedRequestDto input);

    /// <summary>
    /// Received invoices that carry an imputation to this project.
    /// </summary>
    Task<List<UnattachedInvoiceDto>> GetInvoicesForProjectAsync(Guid projectId);

    /// <summary>Received invoices of a supplier.</summary>
    Task<List<UnattachedInvoiceDto>> GetInvoicesForSupplierAsync(Guid supplierId);

    /// <summary>
    /// Every invoice against one order.
    /// </summary>
    /// <param name="purchaseOrderId">The order to list against.</param>
    Task<List<UnattachedInvoiceDto>> GetInvoicesForOrderAsync(Guid purchaseOrderId);

    /// <summary>
    /// Records the user's off-market justification on an invoice.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task JustifyOffMarketAsync(Guid invoiceId, string reason);

    /// <summary>
    /// Returns domain entities rather than DTOs.
    /// </summary>
    Task<List<InvoiceSituationLink>> GetLinksAsync(Guid invoiceId);

    /// <summary>
    /// Debt account per invoice id for the given invoices. A missing id means no invoice.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, Guid>> GetPayableDuesAsync(IReadOnlyList<Guid> invoiceIds);

    /// <summary>Line-by-line view of a reconciled invoice's amounts.</summary>
    Task<List<ReconciledSituationDto>> GetReconciledSituationsAsync(Guid invoiceId);

    /// <summary>The order's restatement.</summary>
    Task<PurchaseRestatementDto> GetRestatementAsync(Guid purchaseOrderId);
}
