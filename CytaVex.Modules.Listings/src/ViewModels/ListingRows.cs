/*
 * Turns a lease DTO and a mandate DTO into read-only display rows for the listing detail panels.
 * Each property reads the wrapped DTO on every access, formatting dates, money and localized
 * labels on the fly. Each row picks one brush key from its status, and ChipPalette derives the
 * soft background and strong foreground chip keys from it.
 */
using CytaVex.Formatting;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Rentals;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.Services.Data;

namespace CytaVex.Modules.Listings.ViewModels;

// ── Ligne de baux (sous-panneau de la fiche) ─────────────────
public sealed class ListingLeaseRow
{
    public ListingLeaseRow(LeaseDto dto) => Dto = dto;
    public LeaseDto Dto { get; }

    public string Number => Dto.Number;
    public string TenantName => Dto.TenantName;
    public string PeriodText => FrenchTypography.ShortDate(Dto.StartDate) + " → "
                                + FrenchTypography.ShortDate(Dto.EndDate);
    public string RentText => Money.Format(Dto.MonthlyRent);

    /// <summary>
    /// The resource key is built from the enum's name, so Active looks up "LeaseStatus_Active".
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance["LeaseStatus_" + Dto.Status];

    /// <summary>
    /// Any status other than the three named falls back to GoldBrush.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        CytaVex.Rentals.LeaseStatus.Draft => "GrayBrush",
        CytaVex.Rentals.LeaseStatus.Active => "GreenBrush",
        CytaVex.Rentals.LeaseStatus.Ended => "RedBrush",
        _ => "GoldBrush",
    };

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    /// <summary>
    /// The overdue amount shows only when strictly positive, so zero hides it.
    /// </summary>
    public bool HasOverdue => Dto.OverdueTotal > 0m;
    public string OverdueText => Money.Format(Dto.OverdueTotal);
}

// ── Ligne de mandat ──────────────────────────────────────────
public sealed class ListingMandateRow
{
    public ListingMandateRow(ListingMandateDto dto) => Dto = dto;
    public ListingMandateDto Dto { get; }

    public string Number => Dto.Number;
    public string OwnerName => Dto.OwnerName;
    public string KindLabel => LanguageLocalizer.Instance["MandateKind_" + Dto.Kind];
    public string PeriodText => FrenchTypography.ShortDate(Dto.StartDate) + " → "
                                + FrenchTypography.ShortDate(Dto.LastDay);
    /// <summary>
    /// The fee keeps at most two decimals, so 7.50 prints as 7.5, formatted with the current thread
    /// culture.
    /// </summary>
    public string FeeText => string.Format(
        LanguageLocalizer.Instance["MandateFeeFormat"], Dto.FeePercent.ToString("0.##"));

    /// <summary>
    /// Termination is checked first, so a terminated mandate reads as terminated even when
    /// IsCurrent is still true.
    /// </summary>
    public string StatusLabel => Dto.TerminatedAt.HasValue
        ? LanguageLocalizer.Instance["MandateTerminated"]
        : Dto.IsCurrent
            ? LanguageLocalizer.Instance["MandateCurrent"]
            : LanguageLocalizer.Instance["MandateExpired"];

    /// <summary>
    /// Same order as the label, and among current mandates an upcoming expiry turns the chip gold.
    /// </summary>
    public string StatusBrushKey => Dto.TerminatedAt.HasValue
        ? "RedBrush"
        : Dto.IsCurrent
            ? (Dto.IsExpiringSoon ? "GoldBrush" : "GreenBrush")
            : "GrayBrush";

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    public bool HasNotes => !string.IsNullOrWhiteSpace(Dto.Notes);
    public string Notes => Dto.Notes ?? string.Empty;

    public bool HasTermination => !string.IsNullOrWhiteSpace(Dto.TerminationReason);
    /// <summary>
    /// Without a termination date, today's date is shown in its place.
    /// </summary>
    public string TerminationText => string.Format(
        LanguageLocalizer.Instance["MandateTerminatedOnFormat"],
        FrenchTypography.ShortDate(Dto.TerminatedAt ?? DateTime.Today),
        Dto.TerminationReason ?? string.Empty);

    public bool CanTerminate => Dto.IsCurrent;
    /// <summary>
    /// Editing stays open for expired mandates until one is terminated, while terminating needs a
    /// current mandate.
    /// </summary>
    public bool CanEdit => !Dto.TerminatedAt.HasValue;
}
