/*
 * Declares supplier due operations: a due schedule and an aged balance, paying and cancelling
 * payments, applying a payment approval decision and creating ad hoc dues. The schedule and aged
 * balance are marked with the purchase order View permission and the changing calls with Update.
 * The decision call and the single-due and payment lookups carry no permission attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Authorization;
using CytaVex.Carriers;

namespace CytaVex.Purchases;

public interface ISupplierDueAppService
{
    [RequiresPermission("Permissions.Achats.BonCommande.View")]
    Task<SupplierDueScheduleDto> GetScheduleAsync(Guid? supplierId = null, bool includeSettled = false,
        CarrierRef? carrier = null, Guid? purchaseOrderId = null);

    [RequiresPermission("Permissions.Achats.BonCommande.View")]
    Task<List<SupplierAgedRowDto>> GetAgedBalanceAsync(DateTime? asOf = null);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<PayDueResultDto> PayAsync(PayDueDto input);

    Task ApplyPaymentDecisionAsync(Guid paymentId, bool approved);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task CancelPaymentAsync(Guid paymentId);

    Task<SupplierDueRowDto> GetDueAsync(Guid id);
    Task<List<SupplierDuePayment>> GetPaymentsAsync(Guid dueId);
    Task<Guid?> GetPaymentDueIdAsync(Guid paymentId);

    [RequiresPermission("Permissions.Achats.BonCommande.Update")]
    Task<SupplierDueRowDto> CreateAdHocAsync(CreateAdHocDueDto input);
}
