using CytaVex.Carriers;

namespace CytaVex.Modules.Hr.ViewModels;

/// <param name="Name">Display name of the carrier.</param>
public sealed record ExpenseSiteOption(CarrierRef? Carrier, string Name);
