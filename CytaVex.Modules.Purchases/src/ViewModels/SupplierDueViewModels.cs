using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// One supplier's open due for the payables view — display
/// accessors stay on the model.
/// </summary>
public sealed class SupplierDueRow
{
    public SupplierDueRow(SupplierDueRowDto dto) => Dto = dto;

    public SupplierDueRowDto Dto { get; }

    public string SupplierName => Dto.SupplierName;
    public string Label => Dto.Label;
    /// <summary>
    /// A missing order number or allocation is shown as a dash, not as an empty cell.
    /// </summary>
    public string OrderNumber => Dto.OrderNumber ?? "—";
    public string PhaseName => Dto.AllocationName ?? "—";
    public string DueDateText => Dto.DueDate.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    /// <summary>Exact amount.</summary>
    public string AmountText => Money.Exact(Dto.Amount);
    public string RemainingText => Money.Exact(Dto.Remaining);
    /// <summary>A partially paid term: show what has already been disbursed.</summary>
    public bool IsPartial => Dto.PaidAmount > 0m;
    public string PaidText => Money.Exact(Dto.PaidAmount);

    /// <summary>Settled rows are not payable.</summary>
    public bool CanPay => Dto.Aging != DueAging.Settled
        && Dto.Remaining > 0m
        && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    /// <summary>The row's Open button: pay a remainder, or inspect what is already
    /// settled.</summary>
    public bool CanOpen => CanPay || Dto.PaidAmount > 0m;

    public bool IsRetention => Dto.Kind == SupplierDueKind.GuaranteeRetention;

    /// <summary>Localized by the enum member's name.</summary>
    public string KindLabel => LanguageLocalizer.Instance[$"DueKind{Dto.Kind}"];

    /// <summary>
    /// The day count is shown only when it is positive; a zero count falls back to the generic
    /// "DueAgingOverdue" label.
    /// </summary>
    public string AgingLabel =>
        Dto.Aging == DueAging.Overdue && Dto.DaysLate > 0
            ? string.Format(LanguageLocalizer.Instance["DueOverdueDays"], Dto.DaysLate)
            : LanguageLocalizer.Instance[$"DueAging{Dto.Aging}"];

    /// <summary>Semantic palette key for the row's accent.</summary>
    public string AccentBrushKey => Dto.Aging switch
    {
        DueAging.Overdue => "RedBrush",
        DueAging.DueSoon => "GoldBrush",
        DueAging.Settled => "GreenBrush",
        _ => "GrayBrush",
    };

    /// <summary>
    /// Both chip keys come from AccentBrushKey, so a new aging colour needs only one mapping.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}

/// <summary>
/// One supplier line of the aged payables view.
/// </summary>
public sealed class SupplierAgedRow
{
    public SupplierAgedRow(SupplierAgedRowDto dto) => _dto = dto;

    private readonly SupplierAgedRowDto _dto;

    public string SupplierName => _dto.SupplierName;
    public string CurrentText => Money.Exact(_dto.Current);
    public string Days60Text => Money.Exact(_dto.Days60);
    public string Days90Text => Money.Exact(_dto.Days90);
    public string OlderText => Money.Exact(_dto.Older);
    public string TotalText => Money.Exact(_dto.Total);

    /// <summary>Set when any balance is 90 days old or older.</summary>
    public bool HasOld => _dto.Days90 != 0m || _dto.Older != 0m;
}
