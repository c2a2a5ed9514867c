namespace CytaVex.Print.Documents;

/// <summary>
/// One line of a purchase order.
/// </summary>
public sealed record PurchaseOrderDocLine(string Designation, string Quantity, string Unit, string UnitPrice, string VatRate, string AmountExclTax);
