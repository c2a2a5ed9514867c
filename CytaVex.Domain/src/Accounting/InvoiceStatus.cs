namespace CytaVex.Accounting;

public enum InvoiceStatus
{
    Draft = 0,
    Issued = 1,
    Paid = 2,
    Void = 3,
    Credited = 4,
    Rejected = 5,
    Proforma = 6,

    // Other names the callers give the same values.
    Open = Issued,
    Sent = Issued,
    Approved = Issued,
    Settled = Paid,
    Cancelled = Void,
}
