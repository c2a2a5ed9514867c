/*
 * Wraps one booking DTO as a list row, turning its status and amounts into display texts, chip
 * colour keys and the flags that decide which actions the row offers. Every property is recomputed
 * from Dto on each read, and the row raises no change notifications of its own. Statuses move
 * through Pending, Confirmed, CheckedIn and CheckedOut, and cancelling is allowed from any of the
 * first three.
 */
using System;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Listings;
using ReactiveUI;

namespace CytaVex.Modules.Listings.ViewModels;

public sealed class BookingRow : ReactiveObject
{
    public BookingRow(ListingBookingDto dto) => Dto = dto;

    public ListingBookingDto Dto { get; }

    public Guid Id => Dto.Id;
    public string Number => Dto.Number;
    public string ListingName => Dto.ListingName;
    public string ClientName => Dto.ClientName;

    public string PeriodText => $"{FrenchTypography.ShortDate(Dto.CheckIn)} → {FrenchTypography.ShortDate(Dto.CheckOut)}";
    public string NightsText => Plural.Format(Dto.Nights, "CountNightOne", "CountNightMany");
    public string TotalText => Money.Format(Dto.Total);
    public string RateText => $"{Money.Format(Dto.NightlyRate)} {LanguageLocalizer.Instance["PerNightShort"]}";

    public string StatusLabel => LanguageLocalizer.Instance["BookingStatus_" + Dto.Status];

    /// <summary>
    /// Same mapping as the detail page: CheckedOut and any other status fall to "GrayBrush".
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        ListingBookingStatus.Pending    => "GoldBrush",
        ListingBookingStatus.Confirmed  => "BlueBrush",
        ListingBookingStatus.CheckedIn  => "GreenBrush",
        ListingBookingStatus.Cancelled  => "RedBrush",
        _                               => "GrayBrush",
    };

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    public bool CanConfirm => Dto.Status == ListingBookingStatus.Pending;
    /// <summary>
    /// Check-in is allowed straight from Pending, so confirming is not a required step.
    /// </summary>
    public bool CanCheckIn => Dto.Status is ListingBookingStatus.Pending or ListingBookingStatus.Confirmed;
    public bool CanCheckOut => Dto.Status == ListingBookingStatus.CheckedIn;
    public bool CanCancel => Dto.Status is not (ListingBookingStatus.Cancelled or ListingBookingStatus.CheckedOut);

    /// <summary>
    /// True for exactly the three statuses that NextStepLabel maps to a label; for CheckedOut or
    /// Cancelled the label is empty.
    /// </summary>
    public bool HasNextStep => Dto.Status is ListingBookingStatus.Pending
        or ListingBookingStatus.Confirmed or ListingBookingStatus.CheckedIn;

    public string NextStepLabel => Dto.Status switch
    {
        ListingBookingStatus.Pending   => LanguageLocalizer.Instance["BookingConfirm"],
        ListingBookingStatus.Confirmed => LanguageLocalizer.Instance["BookingCheckIn"],
        ListingBookingStatus.CheckedIn => LanguageLocalizer.Instance["BookingCheckOut"],
        _ => string.Empty,
    };

    // Un séjour annulé ou clos ne se modifie plus.
    public bool CanEdit => Dto.Status is not (ListingBookingStatus.Cancelled or ListingBookingStatus.CheckedOut);

    public bool HasRemaining => Dto.Remaining > 0m && Dto.Status != ListingBookingStatus.Cancelled;
    /// <summary>
    /// HasRemaining decides whether this is shown; the text itself is still built when Remaining is
    /// zero or the booking is cancelled.
    /// </summary>
    public string RemainingText => string.Format(LanguageLocalizer.Instance["BookingRemainingOf"],
        Money.Format(Dto.Remaining));

    public bool HasPaid => Dto.PaidAmount > 0m;
    public string PaidText => string.Format(LanguageLocalizer.Instance["BookingPaidOf"],
        Money.Format(Dto.PaidAmount));

    public bool CanPrintNote => Dto.Status != ListingBookingStatus.Cancelled;

    /// <summary>
    /// Settling follows the same rule as HasRemaining: an amount still due on a booking that is not
    /// cancelled.
    /// </summary>
    public bool CanSettle => HasRemaining;

    public bool HasRefundTrace => Dto.Status == ListingBookingStatus.Cancelled && Dto.PaidAmount > 0m;

    /// <summary>
    /// The localized pattern receives the formatted retained amount as {0} and the refunded amount
    /// as {1}.
    /// </summary>
    public string RefundTraceText => string.Format(LanguageLocalizer.Instance["BookingRefundTrace"],
        Money.Format(Dto.RetainedAmount), Money.Format(Dto.RefundedAmount));

    public bool HasCancelReason => !string.IsNullOrWhiteSpace(Dto.CancelReason);
    public string CancelReasonText => Dto.CancelReason ?? string.Empty;
}
