namespace CytaVex.Purchases;

/// <summary>
/// Le rapprochement commande / validé / déjà facturé / facture – fonction pure, sans EF ni service.
/// </summary>
/// <remarks>
/// Montants TTC, comme la facture comparée. <paramref name="alreadyBilled"/> doit rester
/// figé avant l'enregistrement de la facture qu'on compare.
/// </remarks>
public static class InvoiceReconciliation
{
    /// <summary>Seuil par défaut, en pourcentage.</summary>
    public static readonly decimal DefaultThresholdPercent = 1m;

    /// <summary>
    /// Returns the full breakdown, not just the level, so callers can show why an invoice was
    /// flagged.
    /// </summary>
    public static ReconciliationResult Compute(
        decimal orderTotal,
        decimal validatedTotal,
        decimal alreadyBilled,
        decimal invoiceAmount,
        decimal thresholdPercent = 1m)
    {
        // What remains billable: validated amount minus what was already invoiced.
        var capBase = validatedTotal - alreadyBilled;
        // Positive only when the invoice exceeds that remainder; e.g. 1010 against 1000 is 10.
        var overrun = invoiceAmount - capBase;

        // With nothing left to bill, any overrun counts as 100%; e.g. 10 over 1000 is 1.00%.
        var overrunPercent = overrun <= 0 ? 0 : capBase > 0
            ? Math.Round(overrun / capBase * 100, 2, MidpointRounding.AwayFromZero)
            : 100m;

        // At exactly the threshold the variance is still minor; above it becomes major.
        var level = overrun <= 0 ? ReconciliationLevel.Match
            : overrunPercent <= thresholdPercent ? ReconciliationLevel.MinorVariance
            : ReconciliationLevel.MajorVariance;

        return new ReconciliationResult(
            orderTotal,
            validatedTotal,
            alreadyBilled,
            capBase,
            overrun,
            overrunPercent,
            level);
    }
}
