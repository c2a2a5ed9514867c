namespace CytaVex.Carriers;

/// <summary>
/// Carrier types of the construction records: a task or milestone carried by a phase, and the
/// records carried by a building site. Same slugs as the phase allocation kind and the site
/// carrier kind.
/// </summary>
public static class CarrierTypes
{
    public const string ConstructionPhase = "phase";
    public const string ConstructionSite = "site";
}
