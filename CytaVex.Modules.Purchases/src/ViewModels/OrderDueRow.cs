/*
 * Wraps one supplier due-date DTO for display, formatting its date with the localizer's culture
 * and its amounts with Money.Exact. Derived flags decide whether payment is offered and whether
 * partial-payment text shows. The aging state picks a brush key that ChipPalette turns into
 * background and foreground keys.
 */
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Ligne de la section « Échéancier ». La colonne « Phase » affiche le nom
/// de l'allocation ; la couleur passe par ChipPalette.
/// </summary>
public sealed class OrderDueRow
{
    public OrderDueRow(SupplierDueRowDto dto) => Dto = dto;

    public SupplierDueRowDto Dto { get; }

    public string Label => Dto.Label;

    public string DueDateText => Dto.DueDate.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    public string RemainingText => Money.Exact(Dto.Remaining);

    public string PhaseName => Dto.AllocationName ?? "—";

    public bool HasPhase => !string.IsNullOrEmpty(Dto.AllocationName);

    /// <summary>
    /// Payment needs an unsettled row, a positive remaining amount and the purchase-order update
    /// permission.
    /// </summary>
    public bool CanPay =>
        Dto.Aging != DueAging.Settled && Dto.Remaining > 0 &&
        PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    public bool IsPartial => Dto.PaidAmount > 0;

    public string PartialText => string.Format(
        LanguageLocalizer.Instance["DuePartialOf"],
        Money.Exact(Dto.PaidAmount), Money.Exact(Dto.Amount));

    /// <summary>
    /// Overdue rows with DaysLate above zero show the day count. Every other case looks up a key
    /// built from the enum name, such as DueAgingDueSoon.
    /// </summary>
    public string AgingLabel => Dto.Aging == DueAging.Overdue && Dto.DaysLate > 0
        ? string.Format(LanguageLocalizer.Instance["DueOverdueDays"], Dto.DaysLate)
        : LanguageLocalizer.Instance[$"DueAging{Dto.Aging}"];

    public string AccentBrushKey => Dto.Aging switch
    {
        DueAging.Overdue => "RedBrush",
        DueAging.DueSoon => "GoldBrush",
        DueAging.Settled    => "GreenBrush",
        _                => "GrayBrush"
    };

    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
