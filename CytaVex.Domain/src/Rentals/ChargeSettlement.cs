using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Rentals;

/// <summary>
/// Yearly charge settlement for one lease, snapshotting the figures used so later edits do not
/// change the result.
/// </summary>
[Table("ChargeSettlements", Schema = "rentals")]
public class ChargeSettlement : CompanyEntityBase<Guid>
{
    public Guid LeaseId { get; set; }

    public Guid ListingId { get; set; }

    /// <summary>Période régularisée — mois limites inclus.</summary>
    public DateTime PeriodStart { get; set; }

    /// <summary>
    /// Inclusive like PeriodStart, so a full year runs from January to December.
    /// </summary>
    public DateTime PeriodEnd { get; set; }

    /// <summary>Part du locataire dans les charges réelles (snapshot, HT).</summary>
    public decimal RealShare { get; set; }

    /// <summary>Provisions effectivement encaissées sur la période (TTC).</summary>
    public decimal CollectedAdvance { get; set; }

    /// <summary>Taux de part retenu, en points (traçabilité de la répartition).</summary>
    public decimal SharePercent { get; set; }

    /// <summary>Solde net signé : positif = à payer, négatif = trop-perçu à rétrocéder.</summary>
    [NotMapped]
    public decimal Balance => RealShare - CollectedAdvance;

    /// <summary>
    /// True only when the tenant paid more than their share; zero balance is neither credit nor
    /// debt.
    /// </summary>
    [NotMapped]
    public bool IsCredit => Balance < 0;

    public ChargeSettlementOutcome Outcome { get; set; }

    public Guid? CashierId { get; set; }

    /// <summary>Loyer de régularisation du prochain mois, s'il a été émis.</summary>
    public Guid? CreditedRentId { get; set; }

    /// <summary>
    /// When the settlement was closed out.
    /// </summary>
    public DateTime SettledAt { get; set; }

    /// <summary>
    /// Part du bail dont la surface est <paramref name="leaseArea"/>, selon
    /// les surfaces <paramref name="allAreas"/> de TOUS les baux du même logement.
    /// </summary>
    /// <remarks>
    /// Toutes les surfaces renseignées, celle du bail comprise → part = sa
    /// surface ÷ la somme. Sinon on répartit à parts égales entre tous les
    /// baux (100 / n) : les surfaces du logement sont incomplètes.
    /// </remarks>
    public static decimal ShareOf(double? leaseArea, IEnumerable<double?> allAreas)
    {
        // Materialised once so the sequence is counted and filtered without enumerating it twice.
        var all = allAreas.ToList();
        // No leases on the listing yields a zero share, not a division by zero.
        if (all.Count == 0)
            return 0;

        // Null, zero and negative areas all count as missing.
        var indexed = all.Where(area => area is > 0).Select(area => area!.Value).ToList();
        // Proportional split only if every lease, this one included, has a positive area; e.g. 30
        // of 30+70 gives 30.0000.
        if (indexed.Count == all.Count && leaseArea is > 0)
        {
            // Cannot be zero here since all entries are positive, but the guard stays for safety
            // of the division.
            var sum = indexed.Sum();
            return sum <= 0
                ? 0
                : Math.Round((decimal)(leaseArea.Value / sum) * 100m, 4);
        }

        // Fallback: equal split, e.g. three leases give 33.3333 each, so the shares may sum
        // slightly under 100.
        return Math.Round(100m / all.Count, 4);
    }

    /// <summary>
    /// Part des encaissements couvrant la charge, au prorata de la provision
    /// dans le loyer. Loyer et charges sont encaissés en bloc : une quittance
    /// partielle paie la charge en même temps que le loyer.
    /// </summary>
    public static decimal CollectedChargePart(
        decimal billed, decimal paid, decimal monthlyRent, decimal monthlyCharges)
    {
        // Nothing billed, nothing paid or no charge provision means no charge was collected.
        if (billed <= 0 || paid <= 0 || monthlyCharges <= 0)
            return 0;

        var total = monthlyRent + monthlyCharges;
        if (total <= 0)
            return 0;

        // Example: billed 1000, rent 800, charges 200, so 200 of the bill is charges.
        var billedCharges = billed * (monthlyCharges / total);
        // Overpayment is capped at 100%; paying 500 of 1000 gives half, so 100.00 of charges.
        var ratio = Math.Min(1m, paid / billed);
        return Math.Round(billedCharges * ratio, 2, MidpointRounding.AwayFromZero);
    }
}
