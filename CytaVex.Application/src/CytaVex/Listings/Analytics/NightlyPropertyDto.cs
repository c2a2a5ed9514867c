using System;

namespace CytaVex.Listings.Analytics;

/// <summary>
/// One property's night-level performance: nights offered and occupied,
/// what they earned, with the derived ratios computed from those figures.
/// </summary>
public sealed class NightlyPropertyDto
{
    /// <summary>
    /// Ratios below are computed on read from the stored counts and revenue, so they never go out
    /// of step with them.
    /// </summary>
    public Guid ListingId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string City { get; set; } = string.Empty;

    /// <summary>
    /// Nights the property was available to book over the reported period.
    /// See <see cref="WasNotMarketed"/>.
    /// </summary>
    public int NightsOffered { get; set; }

    /// <summary>Nights covered by a kept booking.</summary>
    public int NightsOccupied { get; set; }

    /// <summary>
    /// <c>NightsOccupied</c> over <c>NightsOffered</c>, one decimal. Null when
    /// no nights were offered.
    /// </summary>
    public decimal? OccupancyPercent =>
        NightsOffered == 0 ? null : decimal.Round(NightsOccupied / (decimal)NightsOffered * 100m, 1);

    /// <summary>The nightly rates the kept bookings earned.</summary>
    public decimal Revenue { get; set; }

    /// <summary>Revenue per occupied night; null when nothing was occupied.</summary>
    public decimal? AverageNightRate =>
        NightsOccupied == 0 ? null : decimal.Round(Revenue / NightsOccupied, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Revenue per offered night. Null when no nights were offered.
    /// </summary>
    public decimal? RevenuePerOfferedNight =>
        NightsOffered == 0 ? null : decimal.Round(Revenue / NightsOffered, 2, MidpointRounding.AwayFromZero);

    public int StayCount { get; set; }

    public int CancelledCount { get; set; }

    /// <summary>Value of the cancelled stays.</summary>
    public decimal CancelledValue { get; set; }

    /// <summary>True when the property had no offered nights in the period.</summary>
    public bool WasNotMarketed => NightsOffered == 0;
}
