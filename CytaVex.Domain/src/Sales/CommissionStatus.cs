/*
 * Commission states; Pending aliases Provisioned, so both store as 0.
 */
namespace CytaVex.Sales;

public enum CommissionStatus
{
    Provisioned = 0,
    Validated = 1,
    Paid = 2,
    Reversed = 3,
    Pending = Provisioned,
}
