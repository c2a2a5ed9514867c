namespace CytaVex.Cashiers.Dtos
{
    /// <summary>A filed entry that settles an invoice: when, by what means, how much, and the stamp duty beside it.</summary>
    public class InvoiceSettlementDto
    {
        /// <summary>
        /// Identifies the ledger entry, for example to open its receipt.
        /// </summary>
        public Guid CashierId { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Cash, cheque or another means such as a transfer.
        /// </summary>
        public CashierType Means { get; set; }

        /// <summary>The cheque number, where one was tendered.</summary>
        public string? PieceNumber { get; set; }

        /// <summary>What was received for the invoice.</summary>
        public decimal Received { get; set; }

        /// <summary>The stamp duty charged on the same entry. Zero where none was collected.</summary>
        public decimal StampDuty { get; set; }

        /// <summary>The amount of the entry.</summary>
        public decimal Amount { get; set; }
    }
}
