using System;
using System.Collections.Generic;

namespace CytaVex.Cashiers
{
    /// <summary>
    /// The day's cash: what was there when the window opened, what came in and
    /// went out inside it, and the cheques on hand for the counting.
    ///
    /// <c>Date</c> and <c>EndDate</c> are the window. <c>EndDate</c> defaults to
    /// <c>Date</c>, which keeps the original single-day read intact for every
    /// caller that has not learned a range. The two used to be the same parameter
    /// — the cashier counts a day, so there was nowhere a range belonged — and a
    /// range is what every other cashier screen already offers.
    ///
    /// The lines are every move inside the window in order; <c>Opening</c> is not
    /// one of them, so a range's totals are the window's movements rather than
    /// what the drawer holds against them.
    /// </summary>
    public class CashJournalDto
    {
        /// <summary>
        /// Start of the window, inclusive. Opening is taken as of this date.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// End of the counted window, inclusive.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// True for the day the cashier actually counts.
        ///
        /// Decides whether the closing figures are meaningful enough to show as
        /// such: a multi-day window's bank balance is a summed snapshot, and
        /// presenting it as a closing would be a figure nobody acquired.
        /// </summary>
        public bool IsSingleDay => Date.Date == EndDate.Date;

        /// <summary>Cash on hand as of the <c>Date</c> — the till's starting leaf.</summary>
        public decimal Opening { get; set; }

        /// <summary>Cash taken in within the window.</summary>
        public decimal TotalIn { get; set; }

        /// <summary>Cash paid out within the window.</summary>
        public decimal TotalOut { get; set; }

        /// <summary>
        /// What the drawer should hold at the close of the window if nothing was
        /// left unrecorded — over a single day, the counted.
        /// </summary>
        public decimal Closing => Opening + TotalIn - TotalOut;

        /// <summary>
        /// Every movement inside the window, in order. Opening is not among them, so Closing can be
        /// checked as Opening plus the sum of In minus the sum of Out.
        /// </summary>
        public List<CashJournalLineDto> Lines { get; set; } = new();
    }

    /// <summary>
    /// What the agency holds across its two pooled funds.
    ///
    /// One is not a subset of the other — an incaissement puts the same amount in
    /// the cash account and the pending account, and a versement moves it from one
    /// to the other — so neither figure can be read as a part of the whole.
    /// </summary>
    public class CashPositionDto
    {
        /// <summary>Treasury — the cash actually in the till.</summary>
        public decimal Cash { get; set; }

        /// <summary>
        /// The balance in pending bank remittance — money received as a cheque that
        /// has not yet reached the bank.
        ///
        /// <b>Not a sum of cheques.</b> This is the ledger balance of the account,
        /// which knows debits as well as receipts: the cheques presented back for
        /// non-provision are the second side. What the books say a receipt still
        /// stands as is <c>OutstandingChequesDto</c>.
        /// </summary>
        public decimal Bank { get; set; }

        /// <summary>The pair together — the figure a counting would have to reach.</summary>
        public decimal Total => Cash + Bank;
    }

    /// <summary>
    /// One recorded count: what the books held against it and what was found.
    ///
    /// The record is what makes a count a control rather than a transient check —
    /// without it a shortage is recountable at leisure, because nothing downstream
    /// had to carry it.
    /// </summary>
    public class CashCountRecordDto
    {
        /// <summary>
        /// Identity of the stored count.
        /// </summary>
        public Guid Id { get; set; }

        public DateTime Date { get; set; }

        /// <summary>Cash the books said the till held when the count was taken.</summary>
        public decimal Expected { get; set; }

        /// <summary>
        /// Cash actually found in the till.
        /// </summary>
        public decimal Counted { get; set; }

        /// <summary>
        /// What the till was found to be holding differently.
        ///
        /// <b>Signed</b> — a surplus is positive, a shortage is negative.
        /// </summary>
        public decimal Difference => Counted - Expected;

        /// <summary>
        /// Whether the difference has been carried into the books.
        ///
        /// Surfaced because the shortage sits on the balance sheet until somebody
        /// decides who owns it — a cashier's shortage is not a cash balance.
        /// </summary>
        public bool DifferenceBooked { get; set; }

        /// <summary>
        /// The counter's remark on the count.
        /// </summary>
        public string Note { get; set; } = string.Empty;
    }

    /// <summary>
    /// Counting the till against what the books expect.
    ///
    /// The result is signed, not clamped: a shortage is a fact the cashier has to
    /// surface, and reporting zero over a till that comes up <c>-42</c> would bury
    /// exactly what the count exists to find.
    /// </summary>
    public class CashCountDto
    {
        /// <summary>
        /// The day that was counted.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>What the books say the till should hold that day.</summary>
        public decimal Expected { get; set; }

        /// <summary>
        /// Cash actually found in the till.
        /// </summary>
        public decimal Counted { get; set; }

        /// <summary>
        /// Signed in the same way as CashCountRecordDto. Example: expected 500, counted 458 gives
        /// -42.
        /// </summary>
        public decimal Difference => Counted - Expected;

        /// <summary>
        /// True for any shortage, however small. A surplus is not short.
        /// </summary>
        public bool IsShort => Difference < 0m;

        /// <summary>
        /// Exact comparison with no tolerance. A difference of 0.01 either way is not exact.
        /// </summary>
        public bool IsExact => Difference == 0m;
    }

    /// <summary>
    /// Debt attached to a cheque that has not settled.
    ///
    /// A receipt is debt that has not arrived; a bounce is a debt again — this is
    /// the same obligation the registry holds, brought off the ledger's reading.
    /// </summary>
    public class OutstandingChequesDto
    {
        /// <summary>
        /// Cheques received and not yet settled.
        /// </summary>
        public int PendingCount { get; set; }

        /// <summary>
        /// Sum of the pending cheques' amounts.
        /// </summary>
        public decimal PendingAmount { get; set; }

        /// <summary>
        /// Cheques presented back unpaid, and so owed again.
        /// </summary>
        public int BouncedCount { get; set; }
    }

    /// <summary>
    /// The agency's cheques still in hand, read off the registry they were recorded into.
    /// </summary>
    public class ChequePortfolioDto
    {
        /// <summary>Cheques still held, not yet paid, bounced or returned.</summary>
        public int Count { get; set; }

        /// <summary>
        /// Sum of the held cheques.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>Held past their due date — presented late, which is when presentation fails.</summary>
        public int OverdueCount { get; set; }

        /// <summary>
        /// Sum of the overdue cheques, a part of Amount.
        /// </summary>
        public decimal OverdueAmount { get; set; }

        /// <summary>Days the oldest outstanding cheque has been held; 0 when none are outstanding.</summary>
        public int OldestDays { get; set; }
    }

    /// <summary>
    /// A versement droit fixe's amount, computed rather than entered.
    /// </summary>
    public class StampDutyDto
    {
        /// <summary>
        /// The computed duty to pay.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>The rate applied, per mille.</summary>
        public decimal Rate { get; set; }

        /// <summary>
        /// Lower bound on the computed amount.
        /// </summary>
        public decimal Minimum { get; set; }

        /// <summary>
        /// Upper bound on the computed amount.
        /// </summary>
        public decimal Maximum { get; set; }

        /// <summary>
        /// When false, the duty does not apply.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// How the amount was reached, in words, for display.
        /// </summary>
        public string Explanation { get; set; } = string.Empty;
    }
}
