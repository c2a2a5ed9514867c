namespace CytaVex.Treasury;

public enum LoanStatus
{
    /// <summary>
    /// Zero value, so a new loan defaults to Active.
    /// </summary>
    Active = 0,
    Closed = 1,

    // Names the loan screens and service give the same states.
    Planned = Active,
    Draft = Active,
    Repaid = Closed,
}
