using CytaVex.Carriers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Creator-card context: the supplier (ToSupplier) or carrier set/level (ToHolder) an ad-hoc
/// operation targets.
/// Both null = neutral creator (the operation launcher).
/// </summary>
public sealed record AdHocDueContext(Guid? SupplierId = null, CarrierRef? Carrier = null);
