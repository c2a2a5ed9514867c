namespace CytaVex.Treasury;

public enum LoanDeferralKind
{
    /// <summary>
    /// Zero value, so an unset deferral kind reads as InterestOnly.
    /// </summary>
    InterestOnly = 0,
    Total = 1,

    // Partial deferral: the interest is paid, the principal waits.
    Partial = InterestOnly,
}
