/*
 * Turns one ConstructionProgressDto into bindable text, flags and a brush key for the
 * construction-site consultation list. Every member is recomputed from the DTO on each read.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// One construction site in the dedicated consultation view — wraps the projection so
/// the view can show the bar, the carrier origin and the late count without converters.
/// </summary>
public sealed class ConstructionSiteRow(ConstructionProgressDto dto)
{
    public ConstructionProgressDto Dto { get; } = dto;

    /// <summary>
    /// Unlike the widget row, there is no fallback to the project name.
    /// </summary>
    public string SiteName => Dto.SiteName;

    /// <summary>
    /// The key comes from the carrier registry, resolved on each read, or is the standalone key
    /// when Carrier is null.
    /// </summary>
    public string OriginLabel =>
        LanguageLocalizer.Instance[Dto.Carrier is {} carrier
            ? ApplicationServiceProvider.ResolveService<ICarrierRegistry>().KindLabelKeyOf(carrier.Kind)
            : "ConstructionSiteStandalone"];

    public string ProgressText => Percent.Format(Dto.ProgressPercent, decimals: 1);

    public double ProgressValue => (double)Dto.ProgressPercent;

    public bool IsLate => Dto.LatePhaseCount > 0;

    public string LateText => Plural.Sentence(Dto.LatePhaseCount, "PhasesLateOne", "PhasesLateMany");

    public bool HasOpenTasks => Dto.OpenTaskCount > 0;

    public string OpenTasksText => Plural.Sentence(Dto.OpenTaskCount, "WorksOpenTasksOne", "WorksOpenTasksMany");

    public string PhasesText => Plural.Sentence(Dto.PhaseCount, "PhaseCountOne", "PhaseCountMany");

    public bool HasNextMilestone => Dto.NextMilestoneDate.HasValue;

    public string NextMilestoneText => Dto.NextMilestoneDate is {} date
        ? $"{Dto.NextMilestoneName} — {date:dd/MM/yyyy}"
        : string.Empty;

    /// <summary>
    /// Values above 100 also count as finished.
    /// </summary>
    public bool IsFinished => Dto.ProgressPercent >= 100;
    /// <summary>
    /// Only a carrier kind of exactly "site" makes this true; a null Carrier yields false.
    /// </summary>
    public bool IsStandalone => Dto.Carrier?.Kind == "site";

    /// <summary>
    /// Late takes precedence over finished: a late site at 100% is red, an on-time one at 100% is
    /// green, and anything else is blue.
    /// </summary>
    public string ProgressBrushKey => IsLate ? "RedBrush" : IsFinished ? "GreenBrush" : "BlueBrush";
}
