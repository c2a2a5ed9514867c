/*
 * Selects the basis a retention is computed on: amounts including tax (0) or excluding tax (1).
 */
namespace CytaVex.Purchases;

public enum RetentionBasis
{
    InclTax = 0,
    ExclTax = 1,
}
