namespace CytaVex.Listings.Analytics;

/// <summary>
/// Pure-input record describing one property.
/// </summary>
public sealed record NightlyPropertyInput(Guid Id, string Name, string? City, DateTime? MarketedFrom, DateTime? MarketedTo);
