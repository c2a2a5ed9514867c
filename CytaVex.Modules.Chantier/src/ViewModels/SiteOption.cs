using CytaVex.Carriers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Le choix d'un chantier dans la liste déroulante.</summary>
public sealed record SiteOption(CarrierRef Carrier, string Name);
