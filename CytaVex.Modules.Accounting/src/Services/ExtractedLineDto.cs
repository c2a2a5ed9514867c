/*
 * Holds one parsed supplier-invoice line, and every field is nullable, so any value may be
 * missing.
 */
namespace CytaVex.Modules.Accounting.Services;

/// <summary>Article d'une facture fournisseur.</summary>
public sealed class ExtractedLineDto
{
    public string? Description { get; set; }
    public decimal? Quantity { get; set; }
    public decimal? UnitPrice { get; set; }
    public int? VatRate { get; set; }
}
