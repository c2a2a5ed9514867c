namespace CytaVex.Accounting;

public enum JournalCode
{
    OD = 0,
    Sales = 1,
    Purchases = 2,
    Cash = 3,
    Bank = 4,

    // Other names the callers give the same values.
    Od = OD,
    OperationsDiverses = OD,
    VA = Sales,
    AC = Purchases,
    Financial = Bank,
    CashTraining = Bank,
}
