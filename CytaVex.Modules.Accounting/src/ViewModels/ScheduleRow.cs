using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// A row of one asset's plan: the year, the computed dotation, the cumulative depreciation at year end, the N-B-V
/// at year end, and, when that year's dotation has been posted, the posted amount and whether it differs from the
/// computed one.
/// </summary>
public sealed class ScheduleRow
{
    /// <summary>Creates a row.</summary>
    public ScheduleRow(AssetScheduleRowDto dto)
    {
        Year = dto.Year;
        // A posted year with a zero dotation shows a dash rather than a formatted zero; an
        // unposted zero still shows the amount, so a planned zero charge stays visible.
        DotationText = dto.Dotation == 0 && dto.IsPosted ? "—" : Money.Format(dto.Dotation);
        CumulativeText = Money.Format(dto.CumulativeEnd);
        NetBookValueText = Money.Format(dto.NetBookValue);
        IsPosted = dto.IsPosted;
        // Only posted years can differ; an unposted year is never flagged, whatever PostedAmount
        // holds.
        Differs = dto.IsPosted && dto.PostedAmount != dto.Dotation;
        // Blank rather than a formatted zero when unposted, so the column stays empty for planned
        // years.
        PostedText = dto.IsPosted ? Money.Format(dto.PostedAmount) : string.Empty;
        // The label is read once at construction, so a later language change is not reflected in
        // an existing row.
        StateText = LanguageLocalizer.Instance[dto.IsPosted ? "AssetYearPosted" : "AssetYearPlanned"];
        // Both keys must exist as brush resources for the badge to resolve.
        StateBrushKey = dto.IsPosted ? "GreenBrush" : "GrayBrush";
    }

    /// <summary>The calendar year.</summary>
    public int Year { get; }
    /// <summary>The computed dotation (a dash when it is zero and the year is posted).</summary>
    public string DotationText { get; }
    /// <summary>The cumulative depreciation at year end.</summary>
    public string CumulativeText { get; }
    /// <summary>The N-B-V at year end.</summary>
    public string NetBookValueText { get; }
    /// <summary>True when the dotation has been booked.</summary>
    public bool IsPosted { get; }
    /// <summary>True when the posted amount no longer equals the computed one.</summary>
    public bool Differs { get; }
    /// <summary>The amount actually posted (blank when not posted).</summary>
    public string PostedText { get; }
    /// <summary>"Posted" / "Planned".</summary>
    public string StateText { get; }
    /// <summary>The badge brush key (<c>GreenBrush</c> / <c>GrayBrush</c>).</summary>
    public string StateBrushKey { get; }
}
