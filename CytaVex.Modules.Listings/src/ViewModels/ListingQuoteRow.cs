/*
 * Wraps a quote DTO and exposes read-only display strings and flags, each recomputed from the DTO
 * and the shared localizer on every read. The status drives both a localized label and a brush
 * key, which ChipPalette turns into paired soft-background and strong-foreground keys for the
 * status chip.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Sales;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Listing-level quote in the "Quotes" tab: number, client, price,
/// discount, validity and status.
/// </summary>
public sealed class ListingQuoteRow
{
    public ListingQuoteRow(QuoteDto dto) => Dto = dto;

    public QuoteDto Dto { get; }

    /// <summary>
    /// A null or empty quote number falls back to the localized QuoteWithoutNumber text.
    /// </summary>
    public string NumberText => string.IsNullOrEmpty(Dto.Number) ? LanguageLocalizer.Instance["QuoteWithoutNumber"] : Dto.Number;
    public string ClientName => Dto.ClientName;
    public string ProposedText => Money.Exact(Dto.ProposedPrice);
    public bool HasDiscount => Dto.DiscountPercent > 0;
    /// <summary>
    /// The "0.##" format drops trailing zeros, so 12.50 becomes "12.5" and 10 becomes "10".
    /// </summary>
    public string DiscountText => string.Format(LanguageLocalizer.Instance["QuoteDiscountPercent"], Dto.DiscountPercent.ToString("0.##"));
    public string ValidUntilText => string.Format(LanguageLocalizer.Instance["QuoteValidUntilFormat"], Dto.ValidUntil.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture));
    public bool IsDraft => Dto.Status == QuoteStatus.Draft;
    public bool IsSent => Dto.Status == QuoteStatus.Sent;

    /// <summary>
    /// The resource key is built from the enum member name, so Sent looks up "QuoteStatus_Sent".
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance["QuoteStatus_" + Dto.Status];

    /// <summary>
    /// Statuses other than draft, sent, accepted and converted all show red.
    /// </summary>
    public string AccentBrushKey => Dto.Status switch
    {
        QuoteStatus.Draft => "GrayBrush",
        QuoteStatus.Sent => "BlueBrush",
        QuoteStatus.Accepted => "GreenBrush",
        QuoteStatus.Converted => "GoldBrush",
        _ => "RedBrush",
    };

    /// <summary>
    /// Both chip keys come from AccentBrushKey, so the chip colours follow the status mapping
    /// above.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
