/*
 * Wraps a commission DTO as a display row, deriving localized text, brush keys and action flags
 * from its fields on every property read, with nothing cached. The status decides the label, the
 * accent colours and which actions apply.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales.ViewModels;

public sealed class CommissionRow
{
    public CommissionRow(CommissionDto dto) { Dto = dto; }

    public CommissionDto Dto { get; }

    public string PropertyLabel => Dto.PropertyLabel;
    public string ClientName => Dto.ClientName;
    /// <summary>
    /// Null, empty or whitespace seller names show the localized Unassigned text.
    /// </summary>
    public string SellerName => string.IsNullOrWhiteSpace(Dto.SellerName)
        ? LanguageLocalizer.Instance["Unassigned"]
        : Dto.SellerName;

    public string SellerChangeReason => Dto.SellerChangeReason ?? string.Empty;
    public bool HasSellerChangeReason => !string.IsNullOrWhiteSpace(Dto.SellerChangeReason);

    public string BaseText => Money.Exact(Dto.Base);

    public bool IsFixed => Dto.FixedAmount is not null;
    /// <summary>
    /// A fixed amount overrides the percentage; "0.##" trims trailing zeros, so 2.50 shows "2.5 %".
    /// </summary>
    public string RateText => IsFixed
        ? LanguageLocalizer.Instance["CommissionFixed"]
        : $"{Dto.Percent:0.##} %";

    public string AmountText => Money.Exact(Dto.Amount);

    /// <summary>
    /// Status Paid looks up "CommissionStatus_Paid", so every status needs a matching resource
    /// entry.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[$"CommissionStatus_{Dto.Status}"];
    /// <summary>
    /// Any status other than these three falls back to gray.
    /// </summary>
    public string AccentBrushKey => Dto.Status switch
    {
        CommissionStatus.Pending   => "GoldBrush",
        CommissionStatus.Validated => "BlueBrush",
        CommissionStatus.Paid      => "GreenBrush",
        _                          => "GrayBrush"
    };

    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    public bool HasValidatedAt => Dto.ValidatedAt is not null;
    /// <summary>
    /// The date fills the localized format's placeholder, written in the localizer's culture.
    /// </summary>
    public string ValidatedAtText => Dto.ValidatedAt is { } d
        ? string.Format(
            LanguageLocalizer.Instance["CommissionValidatedAtFormat"],
            d.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture))
        : string.Empty;

    public bool HasPaidAt => Dto.PaidAt is not null;
    public string PaidAtText => Dto.PaidAt is { } d
        ? string.Format(
            LanguageLocalizer.Instance["CommissionPaidAtFormat"],
            d.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture))
        : string.Empty;

    /// <summary>
    /// Pending allows validating and seller changes; only Validated allows marking paid.
    /// </summary>
    public bool CanValidate => Dto.Status == CommissionStatus.Pending;

    public bool CanChangeSeller => Dto.Status == CommissionStatus.Pending;
    public bool CanMarkPaid => Dto.Status == CommissionStatus.Validated;
}
