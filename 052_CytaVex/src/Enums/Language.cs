namespace CytaVex.Enums
{
    /// <summary>
    /// Order gives the numeric values, so append only.
    /// </summary>
    public enum Language
    {
        English,
        French,
    }
}
