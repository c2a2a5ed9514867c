namespace CytaVex.Treasury;

public enum LoanStatus
{
    /// <summary>
    /// Zero value, so a new loan defaults to Active.
    /// </summary>
    Active = 0,
    Closed = 1,
}
