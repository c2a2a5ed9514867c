/*
 * Declares work situation operations on purchase orders: drafts, validation and its approval
 * decision, final acceptance, and retention and due lookups. The order lookup is marked with View,
 * changes with Update and draft deletion with Delete. The decision call and the other reads carry
 * no attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Authorization;

namespace CytaVex.Purchases;

public interface IWorkSituationAppService
{
    Task<List<WorkSituationDto>> GetForOrderAsync(Guid purchaseOrderId);

    [RequiresPermission("Permissions.Achats.BonCommande.View")]
    Task<Guid?> GetOrderIdAsync(Guid situationId);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<WorkSituationDto> SaveDraftAsync(SaveWorkSituationDto input);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<WorkSituationDto> ValidateAsync(Guid id);

    Task ApplyValidationDecisionAsync(Guid id, bool approved);

    [RequiresPermission("Permissions.Achats.BonCommande.Delete")]
    Task DeleteDraftAsync(Guid id);

    /// <summary>
    /// This overload takes several orders and returns an int. The overload below takes one order
    /// and returns its retention summary.
    /// </summary>
    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<int> RegisterFinalAcceptanceAsync(IReadOnlyCollection<Guid> purchaseOrderIds, DateTime finalAcceptanceDate,
        int? guaranteeMonths = null);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<RetentionSummaryDto> RegisterFinalAcceptanceAsync(Guid purchaseOrderId, DateTime finalAcceptanceDate,
        int? guaranteeMonths = null);

    Task<RetentionSummaryDto> GetRetentionSummaryAsync(Guid purchaseOrderId);
    Task<List<HeldRetentionDto>> GetHeldRetentionsAsync();
    Task<List<SupplierPaymentDue>> GetDuesForOrderAsync(Guid purchaseOrderId);
}
