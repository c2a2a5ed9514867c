namespace CytaVex.Treasury;

public enum LoanEarlyRepaymentEffect
{
    /// <summary>
    /// Zero value, so an unset effect reads as ReduceInstalment.
    /// </summary>
    ReduceInstalment = 0,
    ReduceTerm = 1,

    // Names the schedule and the loan service give the same effects.
    ReducedInstalment = ReduceInstalment,
    EndLoan = ReduceTerm,
}
