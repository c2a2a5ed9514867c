namespace CytaVex.Rentals;

/// <summary>Entry = état des lieux d'entrée; Exit = état de sortie.</summary>
public enum InspectionKind
{
    /// <summary>
    /// Zero value, so an unset inspection kind reads as Entry.
    /// </summary>
    Entry = 0,
    Exit = 1,
}
