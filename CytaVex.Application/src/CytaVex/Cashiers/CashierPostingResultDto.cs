using System;

namespace CytaVex.Cashiers
{
    /// <summary>
    /// Outcome of attempting to mint a journal entry from a cashier receipt.
    ///
    /// The bridge never blocks a receipt from being saved — a mis-posted ledger
    /// line is recoverable, a lost receipt is not — so this is reported rather
    /// than thrown, and the cashier screen is what decides to surface it.
    /// </summary>
    public class CashierPostingResultDto
    {
        /// <summary>True when a journal entry was minted.</summary>
        public bool Posted { get; set; }

        /// <summary>The minted entry's id — null when <c>Posted</c> is false.</summary>
        public Guid? JournalEntryId { get; set; }

        /// <summary>
        /// Why no entry was minted, for the cashier's eye.
        ///
        /// Null is the answer when a rule deliberately declined — an outflow clears
        /// through the payment-request posting, a receipt without a counterpart is
        /// left to the administrator — which is not something the cashier should be
        /// shown as if it had gone wrong. A rule that could not tell is the case
        /// that reads here: nothing has reached the books, and the books still
        /// balance, which is exactly what makes it hard to notice without this.
        /// </summary>
        public string? Reason { get; set; }
    }
}
