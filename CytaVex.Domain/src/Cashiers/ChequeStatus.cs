namespace CytaVex.Cashiers;

public enum ChequeStatus
{
    NotDeposited = 0,
    Deposited = 1,
    Cleared = 2,
    Rejected = 3,

    // Other names the callers give the same values.
    Pending = NotDeposited,
    Rejet = Rejected,
    Rejeté = Rejected,
    Bounced = Rejected,
}
