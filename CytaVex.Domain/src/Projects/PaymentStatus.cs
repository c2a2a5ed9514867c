namespace CytaVex.Projects;

/// <summary>
/// State of one instalment of a payment schedule (or of a supplier engagement).
/// </summary>
public enum PaymentStatus
{
    Pending = 0,
    NotPaid = Pending,
    Waiting = Pending,
    Paid = 1,
    Paied = Paid,
    Scheduled = 2,
    Active = 3,
}
