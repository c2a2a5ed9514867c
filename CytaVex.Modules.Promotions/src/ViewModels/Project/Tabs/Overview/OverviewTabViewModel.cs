/*
 * Loads a project's statistics, purchase commitment, phase budgets, site analytics, after-sales
 * summary and sales velocity, and turns each result into display strings and visibility flags for
 * the Overview tab. LoadData stores the project id, and OpenAnalyticsAsync uses that id to open
 * the analytics panel. The two tab-switch commands only raise static events, so every subscriber
 * hears them with a null sender, whichever instance raised them.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Chantier;
using CytaVex.Formatting;
using CytaVex.Projects.Dtos;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using Apps.MVVM.Services.Application;
using Apps.MVVM.Services.Data;
using Apps.MVVM.Services.Localization;
using Apps.MVVM.ViewModels;
using System.Linq;
using Carriers;
using CytaVex.Purchases;
using Sav;

/// <summary>
/// The Overview tab — project statistics, purchase commitments, phase budgets,
/// financial analytics, after-sales reserves and sales velocity.
/// </summary>
public class OverviewTabViewModel : ViewModelBase
{
    private readonly IProjectAppService _projectAppService;
    private readonly IPurchaseOrderAppService _purchaseOrders;
    private readonly ISiteAnalyticsService _analytics;
    private readonly IReserveAppService _reserves;
    private readonly ISalesVelocityService _velocity;
    private readonly IPhaseBudgetService _phaseBudgets;

    /// <summary>
    /// Each load replaces this with a new collection instead of clearing it, so the setter's change
    /// notification makes bound views rebind.
    /// </summary>
    [Reactive]
    public ObservableCollection<PhaseMoneyRow> PhaseRows { get; set; } = new();

    [Reactive]
    public bool HasPhases { get; set; }

    /// <summary>
    /// Shown only while HasPhaseUnallocated is true, which needs a positive amount, so zero or a
    /// negative amount stays hidden.
    /// </summary>
    [Reactive]
    public string PhaseUnallocatedText { get; set; } = string.Empty;

    [Reactive]
    public bool HasPhaseUnallocated { get; set; }

    /// <summary>
    /// Set by LoadData and read by OpenAnalyticsAsync, so it names the loaded project only after
    /// LoadData has run.
    /// </summary>
    private Guid ProjectId { get; set; }

    public OverviewTabViewModel(IProjectAppService projectAppService,
                                      IPurchaseOrderAppService purchaseOrders,
                                      ISiteAnalyticsService analytics,
                                      IReserveAppService reserves,
                                      ISalesVelocityService velocity,
                                      IPhaseBudgetService phaseBudgets)
    {
        _velocity = velocity;
        _phaseBudgets = phaseBudgets;
        _projectAppService = projectAppService;
        _purchaseOrders = purchaseOrders;
        _analytics = analytics;
        _reserves = reserves;

        // The status is handed straight to the static ApartmentTabChanged event, and the command
        // does nothing else.
        OpenApartmentTabCommand = ReactiveCommand.CreateFromTask<CytaVex.Projects.Status>(async (status) =>
        {
            OnApartmentTabChanged(status);
        });
        OpenTabCommand = ReactiveCommand.CreateFromTask<string>(async (key) =>
        {
            OnTabChanged(key);
        });
        OpenAnalyticsCommand = ReactiveCommand.CreateFromTask(OpenAnalyticsAsync);
    }

    /// <summary>
    /// These are static, so a handler attached here hears every instance and stays attached after
    /// any single instance is gone.
    /// </summary>
    public static event EventHandler<CytaVex.Projects.Status>? ApartmentTabChanged;
    public static event EventHandler<string>? TabChanged;

    private static void OnApartmentTabChanged(CytaVex.Projects.Status status)
        => ApartmentTabChanged?.Invoke(null, status);

    private static void OnTabChanged(string key)
        => TabChanged?.Invoke(null, key);

    /// <summary>
    /// All six results are fetched before any property is set, and then each section is filled from
    /// its own result only.
    /// </summary>
    public async Task LoadData(Guid projectId)
    {
        ProjectId = projectId;
        // The phase-budget and analytics services take this carrier reference, while the other
        // services take the raw id.
        var carrier = PromotionCarrierProvider.Ref(projectId);

        // The six requests run one after another: the services share one database context, which
        // takes one operation at a time. If any of them fails, the tab keeps its previous values.
        var statsTask = Task.FromResult(await _projectAppService.GetProjectStatsAsync(projectId));
        var commitmentTask = Task.FromResult(await _purchaseOrders.GetProjectCommitmentAsync(projectId));
        var phasesTask = Task.FromResult(await _phaseBudgets.GetReportAsync(carrier));
        var analyticsTask = Task.FromResult(await _analytics.GetReportAsync(carrier));
        var savTask = Task.FromResult(await _reserves.GetProjectSavSummaryAsync(projectId));
        var velocityTask = Task.FromResult(await _velocity.GetAsync(projectId));

        await Task.WhenAll(statsTask, commitmentTask, phasesTask, analyticsTask, savTask, velocityTask);
        ProjectStatsModel = await statsTask;

        var commitment = await commitmentTask;
        CommittedText = Money.Exact(commitment.CommittedInclTax);
        InvoicedText = Money.Exact(commitment.InvoicedTotal);
        RemainingText = Money.Exact(commitment.RemainingToInvoice);
        CommitmentOrderCount = commitment.OrderCount;
        HasCommitment = commitment.OrderCount > 0;

        var phases = await phasesTask;
        PhaseRows = new ObservableCollection<PhaseMoneyRow>(phases.Phases.Select(phase => new PhaseMoneyRow(phase)));
        PhaseUnallocatedText = Money.Exact(phases.Unallocated);
        HasPhaseUnallocated = phases.Unallocated > 0;
        // Derived from the row count, so an empty phase list hides the table while the unallocated
        // line can still show.
        HasPhases = PhaseRows.Count > 0;

        var analytics = await analyticsTask;
        AnalyticsCostText = Money.Exact(analytics.CostTotal);
        AnalyticsRevenueText = Money.Exact(analytics.RevenueTotal);
        AnalyticsMarginText = Money.Exact(analytics.Margin);
        // A null margin percent shows a dash instead of a number.
        AnalyticsMarginPercentText = analytics.MarginPercent is { } pct ? FrenchTypography.PercentCompact(pct) : "—";
        // Any nonzero cost or revenue, negative included, shows the section, and a cost and
        // revenue of 0 and 0 hide it.
        HasAnalytics = analytics.CostTotal != 0 || analytics.RevenueTotal != 0;

        var sav = await savTask;
        HasSav = sav.Total > 0;
        // Joins the total count and the open count, each put in singular or plural wording, with a
        // middle dot between them.
        SavCountText = $"{Plural.Sentence(sav.Total, "ProjectSavCountOne", "ProjectSavCountMany")} · {Plural.Sentence(sav.Open, "ReserveOpenOne", "ReserveOpenMany")}";
        SavProvisionalText = Money.Exact(sav.ProvisionalCost);
        SavActualText = Money.Exact(sav.ActualCost);
        // Empty when WithoutActualCost is zero or less, which leaves no partial-cost note.
        SavPartialText = sav.WithoutActualCost > 0
            ? Plural.Sentence(sav.WithoutActualCost, "ProjectSavPartialOne", "ProjectSavPartialMany")
            : string.Empty;

        var velocity = await velocityTask;
        HasVelocity = velocity.HasData;
        // The 0.# format keeps at most one decimal and drops a trailing zero, so 2.0 shows as 2
        // and 1.5 as 1.5, with the current culture's separator.
        VelocitySalesText = velocity.SalesPerMonth.ToString("0.#");
        VelocityWindowText = string.Format(LanguageLocalizer.Instance["VelocityWindowFormat"], velocity.WindowMonths.ToString("0.#"));
        // The average is rounded to whole days for the plural choice, and Math.Round's default
        // sends halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
        VelocityDelayText = velocity.AverageReservationToSaleDays is { } delay
            ? Plural.Sentence((int)Math.Round(delay), "DaysOne", "DaysMany")
            : "—";
        VelocitySampleText = velocity.ReservationToSaleSample > 0
            ? Plural.Sentence(velocity.ReservationToSaleSample, "VelocitySampleOne", "VelocitySampleMany")
            : LanguageLocalizer.Instance["VelocityNoSample"];
        // The cases are checked in order: no units left gives the sold-out text, a projected date
        // gives the months to go with month and four-digit year, and no date gives the no-rate
        // text.
        VelocitySellOutText = velocity.UnitsAvailable == 0
            ? LanguageLocalizer.Instance["VelocitySoldOut"]
            : velocity.ProjectedSellOutDate is { } finish
                ? string.Format(LanguageLocalizer.Instance["VelocitySellOutFormat"], velocity.MonthsToSellOut?.ToString("0.#"), finish.ToString("MM/yyyy"))
                : LanguageLocalizer.Instance["VelocityNoRate"];
        // This is computed whatever HasVelocity is, so it is filled even while the section is
        // hidden.
        VelocityRemainingText = Plural.Sentence(velocity.UnitsAvailable, "VelocityRemainingOne", "VelocityRemainingMany");
    }

    public ReactiveCommand<CytaVex.Projects.Status, Unit> OpenApartmentTabCommand { get; set; }
    public ReactiveCommand<string, Unit> OpenTabCommand { get; set; }

    /// <summary>Opens the site's financial analytics for the project.</summary>
    public ReactiveCommand<Unit, Unit> OpenAnalyticsCommand { get; }

    /// <summary>
    /// The service provider builds the analytics view model with the context as its constructor
    /// argument, and it opens as a right-sliding panel with no bottom menu and no carousel.
    /// </summary>
    private async Task OpenAnalyticsAsync()
    {
        var context = new ProjectAnalyticsContext(PromotionCarrierProvider.Ref(ProjectId));
        var viewModel = (SiteAnalyticsViewModel)ApplicationServiceProvider.CreateInstance(typeof(SiteAnalyticsViewModel), new object[] { context });
        await SlidingContentService.Instance.OpenSlidingContentAsync<SiteAnalyticsViewModel>(viewModel, isBottomMenuOpen: false, hasCarousel: false, isRightSliding: true, hasRightSlidingPadding: true);
    }

    /// <summary>
    /// Assigned as returned, with no formatting, so it stays null until the first successful load.
    /// </summary>
    [Reactive]
    public ProjectStatsDto ProjectStatsModel { get; set; }

    [Reactive]
    public bool HasCommitment { get; set; }

    /// <summary>
    /// These text defaults are what the view shows before LoadData completes, or if the first load
    /// fails.
    /// </summary>
    [Reactive]
    public string CommittedText { get; set; } = "0,00";

    [Reactive]
    public string InvoicedText { get; set; } = "0,00";

    [Reactive]
    public string RemainingText { get; set; } = "0,00";

    [Reactive]
    public int CommitmentOrderCount { get; set; }

    [Reactive]
    public bool HasAnalytics { get; set; }

    [Reactive]
    public string AnalyticsCostText { get; set; } = "0,00";

    [Reactive]
    public string AnalyticsRevenueText { get; set; } = "0,00";

    [Reactive]
    public string AnalyticsMarginText { get; set; } = "0,00";

    [Reactive]
    public string AnalyticsMarginPercentText { get; set; } = "—";

    [Reactive]
    public bool HasSav { get; set; }

    [Reactive]
    public bool HasVelocity { get; set; }

    [Reactive]
    public string VelocitySalesText { get; set; } = "0";

    [Reactive]
    public string VelocityWindowText { get; set; } = string.Empty;

    [Reactive]
    public string VelocityDelayText { get; set; } = "—";

    [Reactive]
    public string VelocitySampleText { get; set; } = string.Empty;

    [Reactive]
    public string VelocitySellOutText { get; set; } = string.Empty;

    [Reactive]
    public string VelocityRemainingText { get; set; } = string.Empty;

    [Reactive]
    public string SavCountText { get; set; } = string.Empty;
    [Reactive]
    public string SavProvisionalText { get; set; } = "0,00";
    [Reactive]
    public string SavActualText { get; set; } = "0,00";
    [Reactive]
    public string SavPartialText { get; set; } = string.Empty;
}
