namespace CytaVex.Carriers;

/// <summary>
/// The triage's carrier vocabulary — the three modules that anchor incoming
/// money/docs (a sales promotion, a rental listing, a project). A constants class
/// because the kind set is open: further carrier kinds are registered through
/// <see cref="ICarrierProvider"/> without touching shared code.
/// </summary>
public static class CarrierKinds
{
    /// <summary>
    /// These lowercase slugs must equal each provider's Kind, which is also the Web DTO slug.
    /// </summary>
    public const string Promotion = "promotion";
    public const string Listing = "listing";
    public const string Project = "project";
}
