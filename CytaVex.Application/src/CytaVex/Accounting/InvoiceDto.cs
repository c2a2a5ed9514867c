using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Accounting;

/// <summary>An invoice as the lists and the invoice form show it, with what is paid on it.</summary>
public class InvoiceDto : EntityDto<Guid>
{
    public string Number { get; set; }
    public InvoiceDirection Direction { get; set; }
    public InvoiceStatus Status { get; set; }
    public DateTime Date { get; set; }
    public DateTime? DueDate { get; set; }
    public Guid? ClientId { get; set; }
    public string ClientName { get; set; }
    public string ClientNif { get; set; }
    public Guid? SupplierId { get; set; }
    public string SupplierReference { get; set; }
    public string Notes { get; set; }
    public decimal TotalExclTax { get; set; }
    public decimal TotalTax { get; set; }
    public decimal TotalInclTax { get; set; }
    public decimal Paid { get; set; }
    /// <summary>What is still owed. A credit note offsets the original it credits, so neither is owed any more.</summary>
    public decimal Outstanding => Status == InvoiceStatus.Credited || CreditNoteOfInvoiceId is not null ? 0m : TotalInclTax - Paid;
    public bool IsEditable { get; set; }
    public Guid? PurchaseOrderId { get; set; }
    public string PurchaseOrderNumber { get; set; }
    public bool OffMarket { get; set; }
    public string OffMarketReason { get; set; }
    public Guid? CreditNoteId { get; set; }
    public string CreditNoteNumber { get; set; }
    /// <summary>Set on a credit note: the invoice it cancels.</summary>
    public Guid? CreditNoteOfInvoiceId { get; set; }
    public List<InvoiceLineDto> Lines { get; set; } = new();
}

public class InvoiceLineDto
{
    public Guid Id { get; set; }
    public string Description { get; set; }
    public decimal Quantity { get; set; } = 1;
    public decimal UnitPrice { get; set; }
    public int VatRate { get; set; }
    public Guid? AccountId { get; set; }
    public decimal AmountExclTax { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal AmountInclTax { get; set; }
}

/// <summary>Creates or edits a draft invoice.</summary>
public class SaveInvoiceDto : IConcurrencyStamped
{
    public Guid Id { get; set; }
    public byte[] RowVersion { get; set; }
    public InvoiceDirection Direction { get; set; }
    public Guid? ClientId { get; set; }
    public Guid? SupplierId { get; set; }
    public string SupplierReference { get; set; }
    public DateTime Date { get; set; } = DateTime.Today;
    public DateTime? DueDate { get; set; }
    public string Notes { get; set; }
    public Guid? PurchaseOrderId { get; set; }
    public bool OffMarket { get; set; }
    public string OffMarketReason { get; set; }
    public List<InvoiceLineDto> Lines { get; set; } = new();
}

public class PagedInvoiceRequestDto : ISortedRequest
{
    public string SortKey { get; set; }
    public bool SortDescending { get; set; }
    public int SkipCount { get; set; }
    public int MaxResultCount { get; set; } = 25;
    public InvoiceDirection Direction { get; set; }
    public int? Year { get; set; }
    public InvoiceStatus? Status { get; set; }
    public string Search { get; set; }
}

/// <summary>The year's invoiced total and tax, and what the issued invoices are still owed.</summary>
public class InvoiceYearTotalsDto
{
    public decimal Total { get; set; }
    public decimal Tax { get; set; }
    public decimal Outstanding { get; set; }
}
