
namespace CytaVex.Accounting;

/// <summary>
/// Un rapprochement soupçonné: une facture TVA qui ressemble à celle en cours
/// de saisie (même référence, ou un montant identique). Ce n'est qu'un indice —
/// la personne décide, rien n'est bloqué.
/// </summary>
public sealed class VatOverlapDto
{
    public Guid InvoiceId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public string? Reference { get; set; }
    public decimal NetAmount { get; set; }
    public decimal VatAmount { get; set; }

    /// <see cref="VatOverlapReason"/> — pourquoi ce rapprochement a été retenu.
    public VatOverlapReason Reason { get; set; }
}

public static class VatOverlap
{
    /// <summary>
    /// Repère les factures TVA du même mois qui se chevauchent avec celle
    /// en cours de saisie.
    ///
    /// <para>
    /// On retient pour chaque facture le critère le plus fort: référence
    /// identique d'abord, puis montant de TVA identique, puis montant HT
    /// identique. Une facture n'apparaît qu'une fois, avec la raison la plus
    /// forte qui la concerne.
    /// </para>
    /// </summary>
    public static List<VatOverlapDto> Match(
        DateTime date,
        decimal netAmount,
        decimal vatAmount,
        bool isSale,
        string? reference,
        IReadOnlyList<VatInvoiceInput> invoices)
    {
        var wantedReference = (reference ?? string.Empty).Trim();
        // Both sides are rounded to cents before comparing, so 19.005 and 19.01 count as equal
        // (AwayFromZero gives 19.01).
        var net = Round(netAmount);
        var vat = Round(vatAmount);

        var hits = new List<VatOverlapDto>();

        // Only VAT-bearing invoices of the same direction (sale or purchase) and the same calendar
        // month as the entry are compared; the day within the month does not matter.
        foreach (var invoice in invoices)
        {
            if (!invoice.CarriesVat || invoice.IsSale != isSale) continue;
            if (invoice.Date.Year != date.Year || invoice.Date.Month != date.Month) continue;

            VatOverlapReason? reason = null;

            // An empty or whitespace reference on either side never matches, so blank references
            // cannot make every invoice look like a duplicate.
            if (wantedReference.Length > 0
                && !string.IsNullOrWhiteSpace(invoice.Reference)
                && string.Equals(invoice.Reference.Trim(), wantedReference, StringComparison.CurrentCultureIgnoreCase))
            {
                reason = VatOverlapReason.SameReference;
            }
            else if (vat > 0 && Round(invoice.VatAmount) == vat)
            {
                reason = VatOverlapReason.SameVatAmount;
            }
            else if (net > 0 && Round(invoice.NetAmount) == net)
            {
                reason = VatOverlapReason.SameNetAmount;
            }

            if (reason is null) continue;

            hits.Add(new VatOverlapDto
            {
                InvoiceId = invoice.Id,
                Number = invoice.Number,
                Date = invoice.Date,
                Reference = invoice.Reference,
                NetAmount = invoice.NetAmount,
                VatAmount = invoice.VatAmount,
                Reason = reason.Value
            });
        }

        // Les références identiques d'abord, puis de la plus récente à la plus ancienne.
        return [.. hits.OrderBy(row => (int) row.Reason).ThenByDescending(row => row.Date)];
    }

    private static decimal Round(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
