namespace CytaVex.Print.Documents;

/// <summary>
/// Generic record for invoice document lines.
/// </summary>
public sealed record InvoiceDocumentLine(
    string Description,
    string Quantity,
    string UnitPrice,
    string VatRate,
    string AmountExclTax);

/// <summary>
/// VAT group breakdown on invoice.
/// </summary>
public sealed record InvoiceVatGroup(
    string Rate,
    string Amount);

/// <summary>
/// Room recorded in a property inspection.
/// </summary>
public sealed record InspectionRoom(
    string Name,
    string ConditionKey,
    string Note);

/// <summary>
/// Key-value fact for a showcase property.
/// </summary>
public sealed record ShowcaseFact(
    string LabelKey,
    string Value);

/// <summary>
/// Line item for owner rental statement.
/// </summary>
public sealed record OwnerStatementLine(
    string Date,
    string Period,
    string Property,
    string NatureKey,
    string NatureArgument,
    string Collected,
    string Fees,
    string Payout);
