using System;

namespace CytaVex.Cashiers
{
    /// <summary>
    /// One ledger line read back onto the cashier's cash account.
    ///
    /// Unlike <c>CashierPortfolioLineDto</c> — which differences debit against
    /// credit because a portfolio net balance means something — this keeps the
    /// two sides apart, because a counting is done against <i>what came in</i> and
    /// <i>what went out</i> and a difference loses that.
    /// </summary>
    public class CashJournalLineDto
    {
        /// <summary>
        /// When the move was recorded on the cash account.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>The source document — a receipt, a voucher, a statement.</summary>
        public string Reference { get; set; } = string.Empty;

        /// <summary>
        /// Free text that goes with Reference.
        /// </summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>Debit on the cash account — money arriving.</summary>
        public decimal In { get; set; }

        /// <summary>Credit on the cash account — money leaving.</summary>
        public decimal Out { get; set; }

        /// <summary>
        /// Running cash balance once this line has applied, from the opening as of
        /// the <c>From</c> date. The column the cashier counts against — the till
        /// holds the form and the fund together, so neither is shown on its own.
        /// </summary>
        public decimal Balance { get; set; }
    }
}
