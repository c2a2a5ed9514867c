namespace CytaVex.EntityFrameworkCore;

/// <summary>What <see cref="LegacyDatabaseAdopter"/> decided for the database at start.</summary>
public enum LegacyAdoptionDecision
{
    NotNeeded,
    Adopted,
    RefusedDiverged,
}
