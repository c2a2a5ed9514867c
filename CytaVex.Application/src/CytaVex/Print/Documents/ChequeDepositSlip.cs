namespace CytaVex.Print.Documents;

/// <summary>Bordereau de remise de chèques à l'encaissement — date, effets remis, total, banque.</summary>
public sealed class ChequeDepositSlip
{
    public string Date { get; init; } = string.Empty;
    public string? Number { get; init; }
    public string? BankName { get; init; }
    /// <summary>
    /// Defaults to an empty array rather than null, so a slip with no cheques still prints and can
    /// be iterated without a null check.
    /// </summary>
    public IReadOnlyList<DepositedCheque> Cheques { get; init; } = Array.Empty<DepositedCheque>();
    /// <summary>
    /// Set independently of Cheques; nothing here keeps the two in step.
    /// </summary>
    public int Count { get; init; }
    public string CountKey { get; init; } = string.Empty;
    public string Total { get; init; } = string.Empty;
}
