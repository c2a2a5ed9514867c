namespace CytaVex.Treasury;

/// <summary>
/// One line of an amortisation table.
/// </summary>
/// <param name="Number">Rank of the instalment.</param>
/// <param name="Date">Due date of the instalment.</param>
/// <param name="OpeningBalance">Outstanding principal before the instalment.</param>
/// <param name="Interest">Interest of the instalment.</param>
/// <param name="Principal">Principal of the instalment.</param>
/// <param name="Total">Total of the instalment.</param>
/// <param name="ClosingBalance">Outstanding principal after the instalment.</param>
/// <param name="IsDeferral">Whether the instalment falls within a deferral.</param>
public readonly record struct LoanInstalment(
    int Number,
    System.DateTime Date,
    decimal OpeningBalance,
    decimal Interest,
    decimal Principal,
    decimal Total,
    decimal ClosingBalance,
    bool IsDeferral);
