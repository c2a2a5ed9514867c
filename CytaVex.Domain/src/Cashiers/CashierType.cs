namespace CytaVex.Cashiers;

/// <summary>
/// Means of a cash movement. Cash is 0: the cash journal reads CashierType == 0 as the cash desk.
/// </summary>
public enum CashierType
{
    Cash = 0,
    Cheque = 1,
    Transfer = 2,
    Incoming = 3,
    Receipt = 4,
    Inbox = 5,
    Decaissement = 6,
    Cancel = 7,
    Refund = 8,
    transactions = 9,
    Output = 10,

    // Other names the callers give the same values.
    Caisse = Cash,
    Check = Cheque,
    BankTransfer = Transfer,
    CreditTransfer = Transfer,
    Bank = Transfer,
}
