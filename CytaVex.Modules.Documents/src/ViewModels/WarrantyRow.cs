using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Chantier;
using CytaVex.Formatting;

namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>
/// One row of the warranty lists - the warranty plus what the grid shows
/// that the DTO doesn't: who issued it, whether we still hold the archive,
/// and how close it is to lapsing.
/// </summary>
public sealed class WarrantyRow
{
    public WarrantyRow(WarrantyDto dto, string? carrierName)
    {
        Dto = dto;
        CarrierName = carrierName;
    }

    public WarrantyDto Dto { get; }
    public string KindLabel => LanguageLocalizer.Instance[Dto.Kind.ToString()];

    /// <summary>Who issued the guarantee. Null when the carrier's name can't be resolved.</summary>
    public string? CarrierName { get; }

    /// <summary>
    /// A whitespace-only path counts as having no archive.
    /// </summary>
    public bool HasArchive => !string.IsNullOrWhiteSpace(Dto.ArchivePath);

    public bool HasScope => !string.IsNullOrWhiteSpace(Dto.Scope);
    public string ScopeText => Dto.Scope ?? string.Empty;

    /// <summary>The cards show dates, never full instants.</summary>
    public string FromText => FrenchTypography.ShortDate(Dto.From);

    public string UntilText => FrenchTypography.ShortDate(Dto.Until);
    public string ReceptionNumber => Dto.ReceptionNumber;

    /// <summary>The pill's wording - it carries the meaning, the colour only reinforces it.</summary>
    public string StatusLabel => LanguageLocalizer.Instance[
        !Dto.IsActive ? "WarrantyExpired"
        : Dto.ExpiresWithin30Days ? "WarrantyExpiring30"
        : Dto.ExpiresWithin60Days ? "WarrantyExpiring60"
        : "WarrantyActive"];

    /// <summary>Red under thirty days, gold under sixty, green while active, gray once past.</summary>
    public string StatusBrushKey => !Dto.IsActive ? "GrayBrush"
        : Dto.ExpiresWithin30Days ? "RedBrush"
        : Dto.ExpiresWithin60Days ? "GoldBrush" : "GreenBrush";

    /// <summary>The pill's chip tone (pastel fill + dark text).</summary>
    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);
}
