namespace CytaVex.Enums
{
    /// <summary>
    /// The kinds of unit a project holds.
    /// </summary>
    public enum ProjectEntityType
    {
        Apartment,
        Parking,
        Local,

        // Other name the callers give the same value.
        Premise = Local,
    }
}
