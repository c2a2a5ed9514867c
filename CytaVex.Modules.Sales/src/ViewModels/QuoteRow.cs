using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>
/// One quote of the "Quotes" list: number, client, property, validity, seller, discount, status
/// and proposed price, with the states that gate its row actions.
/// </summary>
public sealed class QuoteRow
{
    public QuoteRow(QuoteDto dto) => Dto = dto;

    public QuoteDto Dto { get; }

    public string NumberText => string.IsNullOrEmpty(Dto.Number) ? LanguageLocalizer.Instance["QuoteWithoutNumber"] : Dto.Number;
    public string ClientName => Dto.ClientName;
    public string PropertyLabel => Dto.PropertyLabel;
    public string SellerText => Dto.SellerName ?? string.Empty;
    public string ProposedText => Money.Exact(Dto.ProposedPrice);
    public string DiscountText => Dto.DiscountPercent > 0
        ? string.Format(LanguageLocalizer.Instance["QuoteDiscountPercent"], Dto.DiscountPercent.ToString("0.##"))
        : string.Empty;
    public string ValidUntilText => string.Format(LanguageLocalizer.Instance["QuoteValidUntilFormat"], Dto.ValidUntil.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture));

    /// <summary>A sent quote whose validity has passed shows red until the expiry pass switches it.</summary>
    public string ValidityBrushKey => IsSent && Dto.ValidUntil.Date < DateTime.Today ? "RedBrush" : "DefaultForegroundBrush";

    public string? ExpiryReason => Dto.ExpiryReason;
    public bool HasExpiryReason => !string.IsNullOrEmpty(Dto.ExpiryReason);

    public bool IsDecided => Dto.DecidedAt.HasValue;
    public string DecidedText => Dto.DecidedAt is { } decidedAt
        ? decidedAt.ToLocalTime().ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture)
        : string.Empty;

    public bool IsDraft => Dto.Status == QuoteStatus.Draft;
    public bool IsSent => Dto.Status == QuoteStatus.Sent;

    /// <summary>An accepted quote is frozen; one already closed has nothing left to cancel.</summary>
    public bool CanCancel => Dto.Status is QuoteStatus.Draft or QuoteStatus.Sent;

    /// <summary>Any quote can serve as the base of a new draft on the same property.</summary>
    public bool CanDuplicate => true;

    public string StatusLabel => LanguageLocalizer.Instance["QuoteStatus_" + Dto.Status];

    public string AccentBrushKey => Dto.Status switch
    {
        QuoteStatus.Draft => "GrayBrush",
        QuoteStatus.Sent => "BlueBrush",
        QuoteStatus.Accepted => "GreenBrush",
        QuoteStatus.Converted => "GoldBrush",
        _ => "RedBrush",
    };

    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
