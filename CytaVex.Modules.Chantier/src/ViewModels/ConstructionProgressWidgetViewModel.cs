/*
 * Fills the dashboard construction-progress widget. OnLoadAsync fetches every project's progress
 * projection, wraps each one in a ConstructionProgressRow and derives the average percent and the
 * late-project count from that same list. The summary texts are computed properties, so RaiseState
 * re-notifies them once the reactive fields are set. Each row resolves its origin label through
 * the carrier registry every time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// One project's row in the construction-progress widget — wraps the projection so
/// the view can show the bar, the carrier origin and the late count without converters.
/// </summary>
public sealed class ConstructionProgressRow(ConstructionProgressDto dto)
{
    public ConstructionProgressDto Dto { get; } = dto;

    /// <summary>
    /// The site name wins; a null or blank one falls back to the project name, and the check is
    /// what justifies the null-forgiving operator.
    /// </summary>
    public string ProjectName => string.IsNullOrWhiteSpace(Dto.SiteName) ? Dto.ProjectName : Dto.SiteName!;

    /// <summary>
    /// The label key comes from the carrier registry, resolved on each read, or is the standalone
    /// key when there is no carrier.
    /// </summary>
    public string OriginLabel =>
        LanguageLocalizer.Instance[Dto.Carrier is {} carrier
            ? Apps.MVVM.Services.Application.ApplicationServiceProvider.ResolveService<Carriers.ICarrierRegistry>().KindLabelKeyOf(carrier.Kind)
            : "ConstructionSiteStandalone"];

    public string ProgressText => Percent.Format(Dto.ProgressPercent, decimals: 1);

    /// <summary>
    /// The bar control takes a double, so the decimal percent is converted here.
    /// </summary>
    public double ProgressValue => (double)Dto.ProgressPercent;

    public bool IsLate => Dto.LatePhaseCount > 0;

    public string LateText => Plural.Sentence(Dto.LatePhaseCount, "PhasesLateOne", "PhasesLateMany");

    /// <summary>
    /// Empty whenever there is no date, even if a milestone name exists.
    /// </summary>
    public string NextMilestoneText => Dto.NextMilestoneDate is {} date
        ? $"{Dto.NextMilestoneName} — {date:dd/MM/yyyy}"
        : string.Empty;
}

/// <summary>
/// The dashboard "construction progress" widget — one bar per project (building site or
/// standalone construction site), their average progress and a late count.
/// </summary>
public class ConstructionProgressWidgetViewModel : LazyLoadedViewModelBase
{
    private readonly IConstructionAppService _construction;

    public ConstructionProgressWidgetViewModel(IConstructionAppService construction)
    {
        _construction = construction;
        BeginLoading();
    }

    [Reactive] public List<ConstructionProgressRow> Rows { get; set; } = new();
    [Reactive] public decimal AveragePercent { get; set; }
    [Reactive] public int LateProjectCount { get; set; }

    /// <summary>
    /// Depends on Rows, so it is notified through RaiseState rather than automatically.
    /// </summary>
    public bool HasRows => Rows.Count > 0;

    public string AverageText => Percent.Format(AveragePercent, 1);

    public bool HasLate => LateProjectCount > 0;

    public string LateSummaryText => Plural.Sentence(LateProjectCount, "ProjectsLateOne", "ProjectsLateMany");

    public string Title => LanguageLocalizer.Instance["WidgetConstructionProgress"];

    protected override async Task OnLoadAsync()
    {
        var projects = await _construction.GetAllProgressAsync();
        Rows = projects.Select(p => new ConstructionProgressRow(p)).ToList();
        // Guarded because Average throws on an empty sequence. Math.Round rounds midpoints to
        // even, so 40, 55 and 72.5 average 55.8333 and give 55.8, while 12.25 gives 12.2.
        AveragePercent = Rows.Count > 0 ? Math.Round(projects.Average(p => p.ProgressPercent), 1) : 0;
        // Counts projects, not phases: two projects with 3 and 0 late phases give 1.
        LateProjectCount = projects.Count(p => p.LatePhaseCount > 0);
        // Must follow the assignments above, since the derived texts read Rows, AveragePercent and
        // LateProjectCount.
        RaiseState();
        Loaded(true);
    }

    private void RaiseState()
    {
        this.RaisePropertyChanged(nameof(HasRows));
        this.RaisePropertyChanged(nameof(AverageText));
        this.RaisePropertyChanged(nameof(HasLate));
        this.RaisePropertyChanged(nameof(LateSummaryText));
    }
}
