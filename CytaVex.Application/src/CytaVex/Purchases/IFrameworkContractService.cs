using CytaVex.Authorization;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

/// <summary>
/// Aging buckets for a due amount: not yet due, due within grace, past grace, or settled.
/// </summary>
public enum DueAging
{
    /// <summary>Not yet due.</summary>
    Upcoming,
    /// <summary>Due and unsettled, within the grace window.</summary>
    DueSoon,
    /// <summary>Due and unsettled past the grace window.</summary>
    Overdue,
    /// <summary>Settled — nothing more to expect.</summary>
    Settled,

    // Name the supplier dues give a due not yet reached.
    Current = Upcoming
}

/// <summary>
/// Contract for supplier framework contracts and how orders consume them.
/// </summary>
public interface IFrameworkContractService
{
    /// <summary>
    /// Closed frameworks are excluded unless includeClosed is true.
    /// </summary>
    Task<List<FrameworkContractDto>> GetAllAsync(bool includeClosed = false);

    [RequiresPermission("Permissions.Achats.FrameworkContracts.View")]
    Task<FrameworkContractDto> GetAsync(Guid id);

    /// <summary>
    /// Open frameworks of a supplier — feeds the ordering consumption picker.
    /// No permission: it is reachable from the order dialog.
    /// </summary>
    Task<List<FrameworkContractDto>> GetForSupplierAsync(Guid supplierId);

    /// <summary>
    /// A single save entry point, gated by the Create permission.
    /// </summary>
    [RequiresPermission("Permissions.Achats.FrameworkContracts.Create")]
    Task<FrameworkContractDto> SaveAsync(FrameworkContractDto input);

    /// <summary>
    /// Closing is gated by Update rather than by its own permission.
    /// </summary>
    [RequiresPermission("Permissions.Achats.FrameworkContracts.Update")]
    Task CloseAsync(Guid id);

    [RequiresPermission("Permissions.Achats.FrameworkContracts.Delete")]
    Task DeleteAsync(Guid id);

    /// <summary>The orders consuming this framework.</summary>
    [RequiresPermission("Permissions.Achats.FrameworkContracts.View")]
    Task<List<PurchaseOrderDto>> GetOrdersAsync(Guid id);

    /// <summary>
    /// Save-time check that an order fits its framework.
    /// </summary>
    Task EnsureOrderFitsAsync(PurchaseOrder order);
}
