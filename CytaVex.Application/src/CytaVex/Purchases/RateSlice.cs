// RateSlice : ligne de ventilation TVA d'un relevé (une tranche taux → montants).
namespace CytaVex.Purchases;

public readonly record struct RateSlice(int Rate, decimal AmountInclTax, decimal AmountExclTax)
{
    /// <summary>
    /// Derived, not stored: 120 incl. minus 100 excl. gives 20.
    /// </summary>
    public decimal Vat => AmountInclTax - AmountExclTax;
}
