/*
 * Five account classes, stored as fixed values from Asset 0 to Expense 4.
 */
namespace CytaVex.Accounting;

public enum AccountType
{
    Asset = 0,
    Liability = 1,
    Equity = 2,
    Income = 3,
    Expense = 4,
}
