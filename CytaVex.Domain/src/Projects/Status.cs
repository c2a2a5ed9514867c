namespace CytaVex.Projects;

/// <summary>
/// Sale status of a unit. The French and older names are aliases of the same values.
/// </summary>
public enum Status
{
    Available = 0,
    Disponible = Available,
    Libre = Available,
    Free = Available,
    SALE_OPEN = Available,
    initiation = Available,
    Booked = 1,
    Reserved = Booked,
    Reserve = Booked,
    BookedFor = Booked,
    Hold = Booked,
    Offer = Booked,
    Sold = 2,
    Vendu = Sold,
    Solid = Sold,
    Cancelled = 3,
    Annule = Cancelled,
    InProgress = 4,
    Unavailable = 5,
    None = 6,
    All = 7,
    Delivered = 8,
}
