/*
 * States of a purchase order, with each value fixed per name rather than by declared order, and
 * with aliases at the end.
 */
namespace CytaVex.Purchases;

public enum PurchaseOrderStatus
{
    Draft = 0,
    AwaitingApproval = 1,
    Sent = 2,
    InProgress = 3,
    Settled = 5,
    Cancelled = 6,
    Confirmed = 7,
    DeliveryScheduled = 8,
    PartiallyReceived = 9,
    Received = 10,
    Closed = 12,
    Invoiced = 13,
    Ordered = 14,
    Acknowledged = 15,
    AgreementPending = 16,
    Pending = 17,
    Accepted = 18,
    Refused = 19,
    Submitted = 20,

    // Names the purchases screens use for the same states.
    PendingApproval = AwaitingApproval,
    Committed = Sent,
    FullyInvoiced = Settled,
    PartiallyInvoiced = InProgress,
    /// <summary>
    /// Delivered equals PartiallyReceived (9), so a partly received order also compares equal to
    /// Delivered.
    /// </summary>
    Delivered = PartiallyReceived,
}
