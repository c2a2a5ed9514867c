namespace CytaVex.Listings.Analytics;

/// <summary>
/// Pure-input record describing one seasonal period.
/// </summary>
public sealed record NightlySeasonInput(Guid ListingId, string Name, DateTime From, DateTime To);
