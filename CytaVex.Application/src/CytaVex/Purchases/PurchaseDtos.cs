/*
 * Data shapes for purchase reconciliation, unattached invoices, work situations and restatements.
 * Each class is sealed and holds settable values only. The only derived value is
 * PurchaseRestatementDto.HasAnything.
 */
using System;
using System.Collections.Generic;
using CytaVex.Lists;

namespace CytaVex.Purchases
{
    public sealed class ReconciliationPanelDto
    {
        public string OrderNumber { get; set; }
        public decimal OrderTotal { get; set; }
        public decimal ValidatedTotal { get; set; }
        public decimal AlreadyBilled { get; set; }
        public decimal Available { get; set; }
        public decimal InvoiceAmount { get; set; }
        /// <summary>
        /// Gap and GapPercent are stored as given, and nothing here keeps them consistent with the
        /// other amounts.
        /// </summary>
        public decimal Gap { get; set; }
        public decimal GapPercent { get; set; }
        public ReconciliationLevel Level { get; set; }
    }

    public sealed class UnattachedInvoiceDto
    {
        public Guid InvoiceId { get; set; }
        public string Number { get; set; }
        public string SupplierName { get; set; }
        public DateTime Date { get; set; }
        public decimal TotalInclTax { get; set; }
        public bool IsDraft { get; set; }
    }

    public sealed class ReconciledSituationDto
    {
        public Guid SituationId { get; set; }
        public Guid PurchaseOrderId { get; set; }
        public string OrderNumber { get; set; }
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public decimal SituationAmount { get; set; }
        public decimal LinkedAmount { get; set; }
        public WorkSituationStatus Status { get; set; }
    }

    public sealed class PagedUnattachedRequestDto : ISortedRequest
    {
        public string? SortKey { get; set; }
        public bool SortDescending { get; set; }
        public int SkipCount { get; set; }
        /// <summary>
        /// An unset request carries SkipCount 0 and a page size of 12, which the ISortedRequest
        /// sort fields sit alongside.
        /// </summary>
        public int MaxResultCount { get; set; } = 12;
    }

    public sealed class IssueReconciledResultDto
    {
        public bool Executed { get; set; }
    }

    public sealed class BillableSituationDto
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public decimal AlreadyBilled { get; set; }
        public decimal RemainingToBill { get; set; }
        public decimal Retention { get; set; }
    }

    public sealed class PurchaseRestatementDto
    {
        public decimal DoubleChargedTotal { get; set; }

        public decimal VatLockedInExpense { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so entries can be added without a null check
        /// unless a setter later assigns null.
        /// </summary>
        public List<string> References { get; set; } = new();

        /// <summary>
        /// True when either total is nonzero, including negative values (DoubleChargedTotal -5
        /// gives true). References is not consulted, so a DTO with references but both totals at 0
        /// reports false.
        /// </summary>
        public bool HasAnything
            => DoubleChargedTotal != 0 || VatLockedInExpense != 0;
    }
}
