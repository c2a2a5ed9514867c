/*
 * Origins a resolved property price can have, each explicitly numbered.
 */
namespace CytaVex.Sales;

public enum PriceSource
{
    PropertyAmount = 0,
    PriceList = 1,
    None = 2,
    DevelopmentGrid = 3,
    ClosingQuotation = 4
}
