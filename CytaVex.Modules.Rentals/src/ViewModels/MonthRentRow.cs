using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Rentals;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>Un loyer attendu, tel qu'il se présente au choix d'un règlement.</summary>
public sealed class MonthRentRow
{
    public MonthRentRow(MonthRentDto dto)
    {
        Dto = dto;
    }

    public MonthRentDto Dto { get; }
    public string TenantName => Dto.TenantName;

    public string LeaseNumber => Dto.LeaseNumber;

    /// <summary>L'adresse du bien, pour lever deux attendus homonymes.</summary>
    public string PropertyLabel => Dto.PropertyLabel;

    /// <summary>The property is a listing record: its label is a link (otherwise plain grey text).</summary>
    public bool HasListing => Dto.ListingId.HasValue;

    /// <summary>L'échéance, à la française.</summary>
    public string DueText => FrenchTypography.ShortDate(Dto.DueDate);

    /// <summary>En retard et toujours impayé.</summary>
    public bool IsLate => Dto.IsOverdue && Dto.Status != RentStatus.Paid;

    public string AmountText => Money.Format(Dto.Amount);

    /// <summary>Partiellement réglé.</summary>
    public bool IsPartiallyPaid => Dto.Status == RentStatus.PartiallyPaid;

    /// <summary>Ce qu'il reste à encaisser.</summary>
    public string RemainingText =>
        LanguageLocalizer.Instance["RentRemaining"] + " " + Money.Format(Dto.Remaining);

    public bool IsProrated => Dto.IsProrated;

    public bool IsPaid => Dto.Status == RentStatus.Paid;


    /// <summary>
    /// An overdue unpaid rent reads as late whatever its status. Otherwise the key is "RentStatus_"
    /// plus the status name, so each status needs a resource entry.
    /// </summary>
    public string StatusLabel => Dto.IsOverdue && Dto.Status != RentStatus.Paid
        ? LanguageLocalizer.Instance["RentLate"]
        : LanguageLocalizer.Instance["RentStatus_" + Dto.Status];


    /// <summary>
    /// Precedence is paid, then overdue, then partial. An overdue partial payment shows red.
    /// </summary>
    public string StatusBrushKey => Dto.Status == RentStatus.Paid
        ? "GreenBrush"
        : Dto.IsOverdue
            ? "RedBrush"
            : Dto.Status == RentStatus.PartiallyPaid
                ? "GoldBrush"
                : "BlueBrush";

    /// <summary>
    /// Both shades come from the same brush key, so chip background and text stay matched.
    /// </summary>
    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    /// <summary>Quittance une fois soldé ; encaissement tant qu'il ne l'est pas.</summary>
    public bool HasReceipt => IsPaid;

    public bool CanSettle => !IsPaid;
}
