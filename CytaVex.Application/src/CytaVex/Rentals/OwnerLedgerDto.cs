/*
 * Data shapes for an owner's account: one ledger movement, a running balance across all of the
 * owner's rentals, and a statement over a date range with opening and closing balances and its
 * lines. Totals and signed amounts are stored values, not computed by these classes.
 */
using CytaVex.Enums;

namespace CytaVex.Rentals;

/// <summary>Une ligne du compte.</summary>
public sealed class OwnerLedgerLineDto
{
    public Guid Id { get; set; }
    public DateTime Date { get; set; }
    public DateTime? Period { get; set; }
    public OwnerLedgerKind Kind { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// FeePercent is stored on each line, so lines on the same account can carry different rates.
    /// </summary>
    public decimal FeePercent { get; set; }
    public string Label { get; set; }
    public Guid? CashierId { get; set; }

    /// <summary>Le montant signé selon le sens pour le propriétaire.</summary>
    public decimal SignedAmount { get; set; }

    public string ListingName { get; set; } = string.Empty;
}

/// <summary>Le solde d'un propriétaire, toutes locations confondues.</summary>
public sealed class OwnerBalanceDto
{
    public Guid OwnerId { get; set; }
    public string OwnerName { get; set; } = string.Empty;

    public decimal Collected { get; set; }
    public decimal Fees { get; set; }
    public decimal PaidOut { get; set; }

    /// <summary>Ce que l'agence doit encore.</summary>
    public decimal Due { get; set; }

    public DateTime? LastMovement { get; set; }
}

public sealed class OwnerStatementDto
{
    public Guid OwnerId { get; set; }
    public string OwnerName { get; set; } = string.Empty;

    public DateTime From { get; set; }
    public DateTime To { get; set; }

    /// <summary>
    /// OpeningBalance and ClosingBalance are filled in, not worked out from Lines in this class.
    /// </summary>
    public decimal OpeningBalance { get; set; }
    public decimal Collected { get; set; }
    public decimal Fees { get; set; }
    public decimal PaidOut { get; set; }
    public decimal ClosingBalance { get; set; }

    /// <summary>
    /// Starts as an empty list, so a new statement never has null Lines.
    /// </summary>
    public List<OwnerLedgerLineDto> Lines { get; set; } = new();
}
