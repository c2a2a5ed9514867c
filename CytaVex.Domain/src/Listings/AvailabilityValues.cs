namespace CytaVex.Listings;

/// <summary>A stay that takes a listing's nights: check-in inclusive, check-out exclusive.</summary>
public sealed record OccupiedRange(DateTime CheckIn, DateTime CheckOut);

/// <summary>
/// What one night of a listing is; FreeFrom is set on an occupied night only, to the day the
/// chain of stays covering it ends.
/// </summary>
public sealed record NightlyAvailability(NightlyAvailabilityState State, DateTime? FreeFrom)
{
    public bool IsFree => State == NightlyAvailabilityState.Free;
}

/// <summary>One priced night of a stay quote, with the season whose rate applied.</summary>
public sealed record QuotedNight(DateTime Night, decimal Rate, string SeasonName);
