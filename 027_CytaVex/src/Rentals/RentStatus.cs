namespace CytaVex.Rentals;

public enum RentStatus
{
    /// <summary>
    /// Zero value, so a new rent line defaults to Due.
    /// </summary>
    Due = 0,
    PartiallyPaid = 1,
    Paid = 2,
}
