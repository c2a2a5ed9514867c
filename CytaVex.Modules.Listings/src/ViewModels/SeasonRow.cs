/*
 * Wraps a pricing-season DTO for display, formatting its dates, nightly rate and minimum stay with
 * the shared localizer and formatting helpers.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Formatting;
using CytaVex.Listings;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Pricing season of an object's rate grid: interval, nightly rate and
/// minimum stay.
/// </summary>
public sealed class SeasonRow
{
    public SeasonRow(ListingRateSeasonDto dto) => Dto = dto;

    public ListingRateSeasonDto Dto { get; }
    public Guid Id => Dto.Id;
    public string Name => Dto.Name;
    /// <summary>
    /// One day is subtracted from To before display, so a To falling on the 15th shows the period
    /// ending on the 14th.
    /// </summary>
    public string PeriodText => $"{FrenchTypography.ShortDate(Dto.From)} → {FrenchTypography.ShortDate(Dto.To.AddDays(-1))}";
    public string RateText => $"{Money.Format(Dto.NightlyRate)} {LanguageLocalizer.Instance["PerNightShort"]}";
    public bool HasMinimum => Dto.MinimumNights is > 0;
    /// <summary>
    /// A null minimum gives empty text. Otherwise the count and the two night-count resource keys
    /// go to Plural.Format, whose result fills the SeasonMinimumOf format.
    /// </summary>
    public string MinimumText => Dto.MinimumNights is { } nights
        ? string.Format(LanguageLocalizer.Instance["SeasonMinimumOf"], Plural.Format(nights, "CountNightOne", "CountNightMany"))
        : string.Empty;
}
