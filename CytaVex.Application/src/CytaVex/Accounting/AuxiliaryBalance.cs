using CytaVex.Domain;

namespace CytaVex.Accounting;

/// <summary>
/// Ligne de la balance auxiliaire : un compte de tiers (40/41), ses totaux
/// et la part lettrée ou non.
/// </summary>
public sealed class AuxiliaryBalanceRow
{
    public string Code { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }

    /// <summary>Solde : positif s'il est débiteur, négatif s'il est créditeur.</summary>
    public decimal Balance => Debit - Credit;

    public decimal Lettered { get; set; }
    public decimal Unlettered { get; set; }

    /// <summary>Comptes clients (41).</summary>
    public bool IsReceivable => Code.StartsWith("41", StringComparison.Ordinal);
}

public static class AuxiliaryBalance
{
    /// <summary>
    /// Only accounts whose code starts with 40 or 41 are kept; grouping by code and name splits one
    /// code into two rows if its name differs between lines.
    /// </summary>
    public static List<AuxiliaryBalanceRow> Compute(IEnumerable<AgedLine> lines)
        => lines.Where(l => l.Code.StartsWith("40", StringComparison.Ordinal)
                || l.Code.StartsWith("41", StringComparison.Ordinal))
            .GroupBy(l => (l.Code, l.Name))
            .OrderBy(g => g.Key.Code, StringComparer.Ordinal)
            .Select(g => new AuxiliaryBalanceRow
            {
                Code = g.Key.Code,
                Name = g.Key.Name,
                Debit = g.Sum(l => l.Debit),
                Credit = g.Sum(l => l.Credit),
                Lettered = g.Where(l => l.IsLettered).Sum(l => l.Debit + l.Credit),
                Unlettered = g.Where(l => !l.IsLettered).Sum(l => l.Debit + l.Credit)
            })
            .Where(r => r.Debit != 0 || r.Credit != 0)
            .ToList();
}
