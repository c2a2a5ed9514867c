/*
 * Wraps one property match for a shortlist tile, turning its score, kind, size and reasons into
 * display text and palette keys. The score picks a colour tier, and ChipPalette derives the chip's
 * background and foreground keys from that tier.
 */
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.ViewModels;

// One shortlist tile: palette keys, not brushes — the toolkit resolves and follows the theme.
public sealed class PropertyMatchRow
{
    public PropertyMatchRow(PropertyMatchDto dto)
    {
        Dto = dto;
    }

    public PropertyMatchDto Dto { get; }
    public string Name => Dto.Name;
    public string? ProjectName => Dto.ProjectName;
    public int Score => Dto.Score;
    public string ScoreText => $"{Dto.Score}%";
    public string KindLabel => LanguageLocalizer.Instance[Dto.Kind.ToString()];
    public bool HasType => !string.IsNullOrWhiteSpace(Dto.TypeName);
    public string? TypeName => Dto.TypeName;
    public bool HasSize => Dto.Size > 0;
    /// <summary>
    /// "0.##" drops trailing zeros: 72.50 shows as "72.5 m²" and 80 as "80 m²".
    /// </summary>
    public string SizeText => $"{Dto.Size:0.##} m²";
    public decimal Price => Dto.Price;
    public bool IsStretch => Dto.IsStretch;

    // What made the piece worth showing, each reason localised.
    public string ReasonsText => string.Join(" · ", Dto.Reasons.Select(r => LanguageLocalizer.Instance[r]));

    /// <summary>
    /// Scores of 80 and up are green, 50 to 79 gold, and anything lower gray. For example, 65 gives
    /// GoldBrush.
    /// </summary>
    public string ScoreBrushKey => Dto.Score >= 80 ? "GreenBrush" : Dto.Score >= 50 ? "GoldBrush" : "GrayBrush";
    public string ScoreBgKey => ChipPalette.Soft(ScoreBrushKey);
    public string ScoreFgKey => ChipPalette.Strong(ScoreBrushKey);
}
