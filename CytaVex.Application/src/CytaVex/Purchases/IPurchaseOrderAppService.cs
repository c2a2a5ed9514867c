using CytaVex.Allocations;
using CytaVex.Authorization;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.MultiTenancy;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

/// <summary>
/// Contract for the purchase order lifecycle: draft, send, approval, allocation, cancellation and
/// invoicing.
/// </summary>
public interface IPurchaseOrderAppService
{
    [RequiresPermission("Permissions.Achats.BonCommande.View")]
    Task<PagedResultDto<PurchaseOrderDto>> GetPagedAsync(PagedPurchaseOrderRequestDto input);

    [RequiresPermission("Permissions.Achats.BonCommande.View")]
    Task<SupplierOrderTotalsDto> GetSupplierTotalsAsync(Guid supplierId);

    [RequiresPermission("Permissions.Achats.BonCommande.View")]
    Task<IReadOnlyList<CarrierSupplierTotalsDto>> GetCarrierSupplierTotalsAsync(CarrierRef carrier);

    [RequiresPermission("Permissions.Achats.BonCommande.View")]
    Task<PurchaseOrderDto> GetAsync(Guid id);

    [RequiresPermission("Permissions.Achats.BonCommande.Create")]
    Task<PurchaseOrderDto> SaveDraftAsync(CreatePurchaseOrderDto input);

    /// <summary>
    /// Sending can be followed by an approval decision, which is applied through
    /// ApplySendDecisionAsync.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<PurchaseOrderDto> SendAsync(Guid id);

    /// <summary>Applies the outcome of a send approval decision.</summary>
    Task ApplySendDecisionAsync(Guid id, bool approved);

    /// <summary>
    /// A null allocation is accepted by the signature.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<PurchaseOrderDto> SetAllocationAsync(Guid id, AllocationRef? allocation);

    /// <summary>
    /// Cancelling requires a reason.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<PurchaseOrderDto> CancelAsync(Guid id, string reason);

    /// <summary>
    /// Only drafts can be deleted, as the name states; this uses the Delete permission.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Delete")]
    Task DeleteDraftAsync(Guid id);

    /// <summary>
    /// The project's order engagement.
    /// </summary>
    Task<ProjectCommitmentDto> GetProjectCommitmentAsync(Guid projectId);

    /// <summary>
    /// Records on the order the invoiced total of an external invoice.
    /// </summary>
    /// <param name="id">The order to stamp.</param>
    /// <param name="invoicedTotal">The invoice's total, in the order's currency.</param>
    /// <returns>The updated order.</returns>
    Task<PurchaseOrderDto> RegisterInvoicedTotalAsync(Guid id, decimal invoicedTotal);
}
