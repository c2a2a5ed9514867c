/*
 * Value-equal record holding carrier, supplier and subject, with optional task and allocation
 * defaulting to null.
 */
using CytaVex.Allocations;
using CytaVex.Carriers;

namespace CytaVex.Purchases;

public sealed record PurchaseOrderPrefill(CarrierRef Carrier, Guid SupplierId, string Subject, Guid? ConstructionTaskId = null, AllocationRef? Allocation = null);
