using CytaVex.Carriers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Where the construction-reception surfaces begin — the construction site
/// they live on.
/// </summary>
public sealed record SiteActsContext(CarrierRef Site);
