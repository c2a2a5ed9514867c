namespace CytaVex.Modules.Rentals.ViewModels;

using CytaVex.Rentals;

/// <summary>Item de ComboBox pour la périodicité.</summary>
public sealed record PeriodicityOption(RentPeriodicity Value, string Label);
