using CytaVex.Cashiers;
using CytaVex.Domain;
using CytaVex.Enums;

using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>
/// How an invoice's cashier rows read as net signed amounts.
///
/// A cashier row carries its amount unsigned — the movement's sign lives in
/// its transaction type: a receipt adds to what was settled, a payment takes
/// it back off. This is the one place that reading is written down, so every
/// total built on it agrees about a signed row.
/// </summary>
public static class InvoiceSettlementMath
{
    /// <summary>
    /// Every settlement row of the queryable cashiers — receipts and payments
    /// linked to an invoice and not removed — flattened to the fields a
    /// reading projects from, with the sign already applied.
    ///
    /// Shaped as a projection a query provider translates whole, so the one
    /// method serves an in-memory list and a queryable alike.
    /// </summary>
    public static IQueryable<SettlementRow> Rows(IQueryable<Cashier> cashiers) => cashiers
        .Where(c => !c.IsRemoved && c.InvoiceId != null
            && (c.TransactionType == TransactionType.Rient || c.TransactionType == TransactionType.Paiement))
        .Select(c => new SettlementRow
        {
            CashierId = c.Id,
            InvoiceId = c.InvoiceId!.Value,
            Date = c.Date,
            Means = c.CashierType,
            PieceNumber = c.Reference,
            Received = c.TransactionType == TransactionType.Paiement ? -(c.Amount ?? 0m) : (c.Amount ?? 0m),
            StampDuty = c.TransactionType == TransactionType.Paiement ? -c.StampDuty : c.StampDuty,
            Amount = c.TransactionType == TransactionType.Paiement
                ? -((c.Amount ?? 0m) - c.StampDuty)
                : ((c.Amount ?? 0m) - c.StampDuty),
        });

    /// <summary>
    /// One cashier row of an invoice, signed: the amount as booked, the stamp
    /// duty within it, and what remains once the stamp duty is taken off. Any
    /// projection that wants the same reading selects these.
    /// </summary>
    public sealed class SettlementRow
    {
        /// <summary>
        /// Each row keeps its cashier id and is already filtered to linked invoices, so InvoiceId
        /// is never empty.
        /// </summary>
        public Guid CashierId { get; set; }
        public Guid InvoiceId { get; set; }
        public DateTime Date { get; set; }
        public CashierType Means { get; set; }
        public string? PieceNumber { get; set; }

        /// <summary>The cashier's amount, sign applied.</summary>
        public decimal Received { get; set; }

        /// <summary>The stamp duty, sign applied.</summary>
        public decimal StampDuty { get; set; }

        /// <summary>What the row contributes to a balance: the amount less its stamp duty.</summary>
        public decimal Amount { get; set; }
    }
}
