/*
 * Turns a listing DTO and an optional nightly occupancy into text and colour keys for one list
 * item. The listing kind chooses which price field and suffix are shown, and it also sets the kind
 * chip colour. Availability text and colour come from the nightly state when one was passed in.
 * Without it, they come from the DTO's static availability. Each brush key goes through
 * ChipPalette to get paired background and foreground keys. Every value is recomputed on each
 * read.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// An item in the listings list: free = green, booked = gold, anything else = gray.
/// When <see cref="Nightly"/> (the object's nightly occupancy) is known, it takes
/// precedence over the listing's static availability.
/// </summary>
public sealed class ListingRow
{
    public ListingRow(ListingDto dto, NightlyAvailability? nightly = null)
    {
        Dto = dto;
        Nightly = nightly;
    }

    public ListingDto Dto { get; }

    /// <summary>Nightly occupancy of the object, when known.</summary>
    private NightlyAvailability? Nightly { get; }

    public string Name => Dto.Name;
    public string City => Dto.City ?? string.Empty;
    public string TypeLabel => LanguageLocalizer.Instance[Dto.Type?.ToString() ?? string.Empty];

    /// <summary>
    /// Kinds other than the three handled ones show no label.
    /// </summary>
    public string KindLabel => Dto.Kind switch
    {
        ListingKindType.IsForRentLong => LanguageLocalizer.Instance["ListingForRent"],
        ListingKindType.IsForSale => LanguageLocalizer.Instance["ListingForSale"],
        ListingKindType.IsForRentShortTerm => LanguageLocalizer.Instance["ListingShortTerm"],
        _ => string.Empty,
    };

    /// <summary>Long-term rental = gold; sale = green; anything else = blue.</summary>
    private string KindBrushKey => Dto.Kind switch
    {
        ListingKindType.IsForRentLong => "GoldBrush",
        ListingKindType.IsForSale => "GreenBrush",
        _ => "BlueBrush",
    };

    /// <summary>Chip background/foreground keys resolved by ChipPalette.</summary>
    public string KindBgKey => ChipPalette.Soft(KindBrushKey);
    public string KindFgKey => ChipPalette.Strong(KindBrushKey);

    /// <summary>
    /// The `is &gt; 0` pattern rejects both a null size and a non-positive one, so neither produces
    /// text. A size of 85.5 shows as "85.5 m²".
    /// </summary>
    public string SizeText => Dto.Size is > 0 ? $"{Dto.Size:0.##} m²" : string.Empty;

    /// <summary>
    /// Long-term rent shows the monthly price and short-term rent the nightly price. Every other
    /// kind shows the selling price. A missing or non-positive amount yields an empty string.
    /// </summary>
    public string PriceText => Dto.Kind switch
    {
        ListingKindType.IsForRentLong => Suffixed(Dto.RentByMonthPrice, "PerMonthShort"),
        ListingKindType.IsForRentShortTerm => Suffixed(Dto.RentByDayPrice, "PerNightShort"),
        _ => Dto.ActualSellingPrice is > 0 ? Money.Format(Dto.ActualSellingPrice.Value) : string.Empty,
    };

    /// <summary>
    /// For example, 1200 with PerMonthShort gives the Money.Format text, then a space, then the
    /// localized suffix. The same `is &gt; 0` test applies as for the sale price.
    /// </summary>
    private static string Suffixed(decimal? amount, string suffixKey) =>
        amount is > 0
            ? $"{Money.Format(amount.Value)} {LanguageLocalizer.Instance[suffixKey]}"
            : string.Empty;

    /// <summary>
    /// Nightly data takes precedence when present. An unrecognised nightly state falls back to the
    /// DTO availability label, the same as having no nightly data. Booked fills the
    /// NightlyOccupiedUntil format with FreeFrom as a short date, or with an empty string when
    /// FreeFrom is null.
    /// </summary>
    public string AvailabilityLabel =>
        Nightly is { } night
            ? night.State switch
            {
                NightlyAvailabilityState.Free => LanguageLocalizer.Instance["NightlyFree"],
                NightlyAvailabilityState.Inaccessible => LanguageLocalizer.Instance["NightlyNotMarketed"],
                NightlyAvailabilityState.Booked => string.Format(
                    LanguageLocalizer.Instance["NightlyOccupiedUntil"],
                    night.FreeFrom is { } date ? FrenchTypography.ShortDate(date) : string.Empty),
                _ => LanguageLocalizer.Instance[Dto.Availability?.ToString() ?? string.Empty],
            }
            : LanguageLocalizer.Instance[Dto.Availability?.ToString() ?? string.Empty];

    /// <summary>
    /// The colour mapping is separate from the label mapping. With nightly data, only Free (green)
    /// and Booked (gold) are coloured, and Inaccessible and others are gray. Without nightly data,
    /// short-term availability is green, by-appointment is gold and anything else is gray.
    /// </summary>
    public string AvailabilityBrushKey =>
        Nightly is { } night
            ? night.State switch
            {
                NightlyAvailabilityState.Free => "GreenBrush",
                NightlyAvailabilityState.Booked => "GoldBrush",
                _ => "GrayBrush",
            }
            : Dto.Availability switch
            {
                ListingAvailabilityType.IsAvailableShortTerm => "GreenBrush",
                ListingAvailabilityType.IsAvailableOnAppointment => "GoldBrush",
                _ => "GrayBrush",
            };

    public string AvailabilityBgKey => ChipPalette.Soft(AvailabilityBrushKey);
    public string AvailabilityFgKey => ChipPalette.Strong(AvailabilityBrushKey);
}
