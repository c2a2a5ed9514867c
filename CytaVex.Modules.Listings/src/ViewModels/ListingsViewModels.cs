/*
 * Adapts rental data for display as read-only rows: RentalChargeRow wraps a charge DTO and formats
 * it on each property read, while CalendarNight is one day cell of a month grid, turning an
 * availability state into flags and dimming days outside the shown month.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Listings;
using CytaVex.Rentals;

namespace CytaVex.Modules.Listings.ViewModels;

// ═══════════════════════════════════════════════════════════════
// Rental master data
// ═══════════════════════════════════════════════════════════════
public sealed class RentalChargeRow
{
    public RentalChargeRow(RentalChargeDto dto) { Dto = dto; }
    public RentalChargeDto Dto { get; }
    /// <summary>
    /// The resource key is built from the nature value's text, so each nature needs a matching
    /// ChargeNature_ entry.
    /// </summary>
    public string NatureLabel => LanguageLocalizer.Instance[$"ChargeNature_{Dto.Nature}"];
    public string AmountText => Money.Exact(Dto.Amount);
    /// <summary>
    /// The fixed dd/MM/yyyy pattern ignores culture.
    /// </summary>
    public string PeriodText => $"{Dto.PeriodStart:dd/MM/yyyy} → {Dto.PeriodEnd:dd/MM/yyyy}";
    public bool HasLabel => !string.IsNullOrWhiteSpace(Dto.Label);
    /// <summary>
    /// A null label reads as an empty string.
    /// </summary>
    public string Label => Dto.Label ?? string.Empty;
}

public sealed class CalendarNight
{
    public CalendarNight(DateTime date, bool inMonth, NightlyAvailabilityState state,
        string? label, Guid? bookingId, string brushKey)
    {
        Date = date;
        IsInMonth = inMonth;
        Label = label;
        BookingId = bookingId;
        IsOccupied = state == NightlyAvailabilityState.Occupied;
        // Any state other than Free counts as marketed, so an occupied night is also marketed.
        IsMarketed = state != NightlyAvailabilityState.Free;
        BgKey = brushKey;
    }

    public DateTime Date { get; }
    public bool IsInMonth { get; }
    public string DayText => Date.Day.ToString();
    public string? Label { get; }
    public bool HasLabel => !string.IsNullOrEmpty(Label);
    public Guid? BookingId { get; }
    public bool IsOccupied { get; }
    public bool IsMarketed { get; }
    public string BgKey { get; }
    /// <summary>
    /// Grid days from neighbouring months are drawn at 0.35 opacity.
    /// </summary>
    public double Opacity => IsInMonth ? 1.0 : 0.35;
}
