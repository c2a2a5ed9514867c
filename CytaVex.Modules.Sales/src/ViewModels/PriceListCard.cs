using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>
/// Read-only wrapper around <see cref="PriceListDto"/> exposed by the list view. We
/// pre-compute the small detail points displayed in the card (start date, archive badge)
/// in the view model so the AXAML stays declarative.
/// </summary>
public sealed class PriceListCard
{
    public PriceListCard(PriceListDto dto)
    {
        Dto = dto;
        // Lines are wrapped once at construction, so the card reflects the DTO as it was passed
        // in; a reload builds new cards rather than mutating these.
        Lines = dto.Lines.Select(line => new PriceListLineRow(line)).ToList();
    }

    public PriceListDto Dto { get; }

    public string PhaseName => Dto.PhaseName;

    public bool IsActive => Dto.IsActive;

    public bool IsArchived => Dto.IsArchived;

    /// <summary>
    /// The chip is shown for active or archived lists; a list that is neither gets no badge.
    /// </summary>
    public bool HasChip => IsActive || IsArchived;

    /// <summary>
    /// Archived wins over active, so a DTO flagged both shows the archived label and gray colours.
    /// </summary>
    public string ChipLabel => LanguageLocalizer.Instance[IsArchived ? "Archived" : "Active"];

    private string ChipBrushKey => IsArchived ? "GrayBrush" : "GreenBrush";

    public string ChipBgKey => ChipPalette.Soft(ChipBrushKey);

    public string ChipFgKey => ChipPalette.Strong(ChipBrushKey);

    public string StartDateText => Dto.StartDate.ToString(
        "dd MMM yyyy",
        LanguageLocalizer.Instance.Culture);

    public bool CanArchive => !Dto.IsArchived;

    public List<PriceListLineRow> Lines { get; }

    /// <summary>
    /// Reads the DTO count rather than Lines, which holds the same number of rows.
    /// </summary>
    public bool HasLines => Dto.Lines.Count > 0;
}
