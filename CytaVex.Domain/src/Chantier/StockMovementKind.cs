/*
 * Kinds of stock movement, stored as the fixed values 0 to 3.
 */
namespace CytaVex.Chantier;

public enum StockMovementKind
{
    Entry = 0,
    Consumption = 1,
    Transfer = 2,
    Adjustment = 3,
}
