namespace CytaVex.Enums
{
    /// <summary>
    /// The apartment settings lists: facades, modes and types; All asks for the three.
    /// </summary>
    public enum EnumAppartmentSetting
    {
        Facade,
        Mode,
        Type,
        All,

        // Other names the callers give the same values.
        Facid = Facade,
        ApartmentFacades = Facade,
        ApartmentModes = Mode,
        ApartmentTypes = Type,
        AppartmentType = Type,
    }
}
