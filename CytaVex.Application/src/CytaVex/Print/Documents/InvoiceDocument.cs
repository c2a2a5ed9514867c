/*
 * Holds an invoice as strings that are already formatted, with init-only properties, so a caller
 * fills it once through an object initializer and printing code only reads it.
 */
namespace CytaVex.Print.Documents;

/// <summary>
/// An invoice document: read-only, already formatted, ready to show and to print.
/// </summary>
public sealed class InvoiceDocument
{
    public string KindKey { get; init; } = string.Empty;

    public string Number { get; init; }
    public string Date { get; init; } = string.Empty;

    public string DueDate { get; init; }

    public string ClientName { get; init; }
    public string? ClientAddress { get; init; }

    public string? ClientNif { get; init; }
    public string? ClientNis { get; init; }
    public string? ClientRc { get; init; }
    public string? Notes { get; init; }

    /// <summary>
    /// The lists default to empty arrays, so an invoice built without lines or VAT groups reads as
    /// empty rather than null.
    /// </summary>
    public IReadOnlyList<InvoiceDocumentLine> Lines { get; init; } = Array.Empty<InvoiceDocumentLine>();

    public string TotalExclTax { get; init; } = string.Empty;
    public IReadOnlyList<InvoiceVatGroup> VatGroups { get; init; } = Array.Empty<InvoiceVatGroup>();
    public string TotalInclTax { get; init; } = string.Empty;
}
