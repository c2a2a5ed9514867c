namespace CytaVex.Purchases
{
    /// <summary>
    /// Result of reconciliation between order and validations
    /// </summary>
    public sealed record ReconciliationResult(
        decimal OrderTotal,
        decimal ValidatedTotal,
        decimal AlreadyBilled,
        decimal Available,
        decimal Gap,
        decimal GapPercent,
        ReconciliationLevel Level
    );
}
