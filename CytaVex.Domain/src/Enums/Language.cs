namespace CytaVex.Enums
{
    /// <summary>
    /// Order gives the numeric values, so append only.
    /// </summary>
    public enum Language
    {
        English,
        French,

        // The same languages under their short names (same stored values).
        En = English,
        en = English,
        Fr = French,
        fr = French,
        FR = French,
    }
}
