namespace CytaVex.Rentals;

/// <summary>Ciclo de um aditamento: Proposed → Applied ou Declined.</summary>
public enum LeaseAmendmentStatus
{
    /// <summary>
    /// Zero value, so a new amendment defaults to Proposed.
    /// </summary>
    Proposed = 0,
    Applied = 1,
    Declined = 2,
    Pending = Proposed,
}
