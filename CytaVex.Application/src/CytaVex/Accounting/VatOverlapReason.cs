/*
 * Lists three overlap reasons, each with an explicit, fixed numeric value.
 */
namespace CytaVex.Accounting;

public enum VatOverlapReason
{
    SameReference = 0,
    SameVatAmount = 1,
    SameNetAmount = 2,
}
