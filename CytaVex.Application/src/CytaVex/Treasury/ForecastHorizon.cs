namespace CytaVex.Treasury;

/// <summary>
/// Explicit values. ThirteenWeeks is 0, so it is the default of the type.
/// </summary>
public enum ForecastHorizon
{
    ThirteenWeeks = 0,
    SixMonths = 1,

    // Names the forecast and its screen give the same horizons.
    Weekly = ThirteenWeeks,
    Weeks = ThirteenWeeks,
    Monthly = SixMonths,
    Months = SixMonths,
}
