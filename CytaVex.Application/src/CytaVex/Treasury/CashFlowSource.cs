/*
 * Sources a treasury cash flow can come from, explicitly numbered.
 */
namespace CytaVex.Treasury;

public enum CashFlowSource
{
    ClientInstalment = 0,
    SupplierDue = 1,
    Commission = 2,
    Rent = 3,
    CreditTranche = 4,
    Loan = 5
}
