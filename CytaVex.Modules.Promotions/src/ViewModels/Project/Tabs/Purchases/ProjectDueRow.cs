using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

/// <summary>
/// View-ready wrapper over a <see cref="SupplierDueRowDto"/> row of the project’s
/// supplier-due List — every derived view property reads from the wrapped DTO.
/// </summary>
public sealed class ProjectDueRow
{
    public ProjectDueRow(SupplierDueRowDto dto)
    {
        Dto = dto;
    }

    public SupplierDueRowDto Dto { get; }

    public string SupplierName => Dto.SupplierName;
    public string Label => Dto.Label;
    /// <summary>
    /// Formatted with the localizer's current culture, so month names follow the UI language.
    /// </summary>
    public string DueDateText => Dto.DueDate.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string RemainingText => Money.Exact(Dto.Remaining);
    public string AmountText => Money.Exact(Dto.Amount);

    public bool HasOrder => !string.IsNullOrWhiteSpace(Dto.OrderNumber);
    /// <summary>
    /// Null order numbers become empty text; HasOrder also treats whitespace-only numbers as
    /// absent.
    /// </summary>
    public string OrderNumber => Dto.OrderNumber ?? string.Empty;

    public bool HasAllocation => !string.IsNullOrWhiteSpace(Dto.AllocationName);
    public string AllocationName => Dto.AllocationName ?? string.Empty;

    /// <summary>"partial" marker — part of the amount is already paid.</summary>
    public bool IsPartial => Dto.PaidAmount > 0m;
    public string PartialText =>
        string.Format(
            LanguageLocalizer.Instance["DuePartialOf"],
            Money.Exact(Dto.PaidAmount),
            Money.Exact(Dto.Amount));

    /// <summary>A retention due, from the row’s own kind.</summary>
    public bool IsRetention => Dto.Kind == SupplierDueKind.Retention;

    /// <summary>
    /// The resource key is built from the enum name, so each SupplierDueKind member needs a
    /// matching "DueKind…" entry.
    /// </summary>
    public string KindLabel => LanguageLocalizer.Instance["DueKind" + Dto.Kind];

    /// <summary>"Pay" is offered while something is still left to pay.</summary>
    public bool CanPay => Dto.Remaining > 0m;

    public string AgingLabel
    {
        get
        {
            var l = LanguageLocalizer.Instance;
            // The day count is shown only for an overdue due with DaysLate above zero; otherwise
            // the plain per-aging text is used.
            if (Dto.Aging == DueAging.Overdue && Dto.DaysLate > 0)
                return string.Format(l["DueOverdueDays"], Dto.DaysLate);
            return l["DueAging" + Dto.Aging];
        }
    }

    /// <summary>
    /// Each aging value maps to a theme brush key; any aging outside the three listed falls back to
    /// "GrayBrush".
    /// </summary>
    public string AccentBrushKey
    {
        get => Dto.Aging switch
        {
            DueAging.Overdue => "RedBrush",
            DueAging.DueSoon => "GoldBrush",
            DueAging.Upcoming => "GreenBrush",
            _ => "GrayBrush"
        };
    }

    /// <summary>
    /// Background and foreground keys are both derived from AccentBrushKey, so the chip colours
    /// always follow the aging.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
