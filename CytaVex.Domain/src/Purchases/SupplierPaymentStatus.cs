/*
 * Supplier payment states stored as integers; PendingApproval, 0, is the default value of the
 * enum.
 */
namespace CytaVex.Purchases;

public enum SupplierPaymentStatus
{
    PendingApproval = 0,
    Executed = 1,
    Rejected = 2,
    Cancelled = 3,
}
