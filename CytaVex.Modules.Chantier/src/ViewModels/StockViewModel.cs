/*
 * Formats stock rows and stock movements into display text for lists. Each class reads its DTO
 * once in the constructor into read-only properties, and its Has… flags let the view hide blank
 * parts.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Chantier;
using CytaVex.Formatting;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Une ligne de stock formatée pour la liste.</summary>
public sealed class StockLine
{
    public StockLine(StockRowDto dto)
    {
        Dto = dto;
        ArticleName = dto.ArticleName;
        SiteName = dto.SiteName;
        HasSiteName = !string.IsNullOrEmpty(dto.SiteName);
        Family = dto.Family;
        HasFamily = !string.IsNullOrEmpty(dto.Family);
        // The 0.### pattern keeps up to three decimals and drops trailing zeros, so 2.500 with
        // unit m shows as 2.5 m, using the current culture's decimal mark.
        QuantityText = $"{dto.Quantity:0.###} {dto.Unit}";
        AverageText = Money.Format(dto.AverageCost);
        ValueText = Money.Format(dto.Value);
    }

    public StockRowDto Dto { get; }
    public string ArticleName { get; }
    public string SiteName { get; }
    public bool HasSiteName { get; }
    public string Family { get; }
    public bool HasFamily { get; }
    public string QuantityText { get; }
    public string AverageText { get; }
    public string ValueText { get; }
}

/// <summary>Une ligne du journal de mouvements formatée pour la liste.</summary>
public sealed class MovementLine
{
    public MovementLine(StockMovementDto dto)
    {
        // The resource key is built from the movement kind.
        KindLabel = LanguageLocalizer.Instance[$"StockKind{dto.Kind}"];
        ArticleName = dto.ArticleName;
        SiteName = dto.SiteName;
        HasSiteName = !string.IsNullOrEmpty(dto.SiteName);
        // Only positive quantities get an explicit plus; negatives keep their own minus, and zero
        // shows no sign with IsIn false.
        QuantityText = $"{(dto.Quantity > 0 ? "+" : string.Empty)}{dto.Quantity:0.###} {dto.Unit}";
        IsIn = dto.Quantity > 0;
        // The value is shown unsigned because IsIn carries the direction.
        ValueText = Money.Format(Math.Abs(dto.Value));
        DateText = FrenchTypography.ShortDate(dto.Date);
        // The author is appended to the reason only when both are set. Blank parts are dropped, so
        // a reason with no author and no phase or note shows just the reason.
        DetailText = string.Join(" · ", new[] { dto.PhaseName, dto.Reason is null || dto.AuthorizedBy is null ? dto.Reason : dto.Reason + " — " + dto.AuthorizedBy, dto.Note }.Where(part => !string.IsNullOrWhiteSpace(part)));
    }

    public string KindLabel { get; }
    public string ArticleName { get; }
    public string SiteName { get; }
    public bool HasSiteName { get; }
    public string QuantityText { get; }
    public bool IsIn { get; }
    public string ValueText { get; }
    public string DateText { get; }
    public string DetailText { get; }
    public bool HasDetail => !string.IsNullOrEmpty(DetailText);
}
