namespace CytaVex.Accounting;

public enum InvoiceDirection
{
    Sale = 0,
    Purchase = 1,

    // Other names the callers give the same values.
    Sales = Sale,
    Customer = Sale,
    Received = Purchase,
}
