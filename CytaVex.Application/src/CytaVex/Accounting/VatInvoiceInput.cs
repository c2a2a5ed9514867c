namespace CytaVex.Accounting;

/// <summary>
/// A flat input for VAT rebooking: an invoice with its net + VAT amounts,
/// sale or purchase, and whether it carries VAT.
/// </summary>
public sealed record VatInvoiceInput(
    Guid Id,
    string Number,
    DateTime Date,
    bool IsSale,
    bool CarriesVat,
    string Reference,
    decimal NetAmount,
    decimal VatAmount);
