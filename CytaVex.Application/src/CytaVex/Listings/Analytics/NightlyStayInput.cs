namespace CytaVex.Listings.Analytics;

/// <summary>
/// Pure-input record describing one reservation.
/// </summary>
public sealed record NightlyStayInput(Guid ListingId, DateTime CheckIn, DateTime CheckOut, decimal Total, bool IsCancelled);
