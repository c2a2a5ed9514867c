/*
 * Loads one project's site analytics report, shows its totals as formatted text, lists its cost
 * and revenue natures as sections, and draws a monthly cost column chart. The constructor sets up
 * the close and print commands, then calls BeginLoading. OnLoadAsync keeps the fetched report in a
 * field so that printing passes that same object to the document service. Printing does nothing
 * until a report has been stored, and print failures are logged rather than raised.
 */
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Chantier;
using CytaVex.Formatting;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

/// <summary>Projet → Analytique — ensemble des réalisations du chantier, tous type de charges confondus.</summary>
public class SiteAnalyticsViewModel : LazyLoadedViewModelBase
{
    private readonly ISiteAnalyticsService _analytics;
    private readonly ISiteAnalyticsDocumentService _documents;
    /// <summary>
    /// Supplies the Project used both to fetch the report and to tag print error logs with its Id.
    /// </summary>
    private readonly ProjectAnalyticsContext _context;

    public SiteAnalyticsViewModel(
        ISiteAnalyticsService analytics,
        ISiteAnalyticsDocumentService documents,
        ProjectAnalyticsContext context)
    {
        _analytics = analytics;
        _documents = documents;
        _context = context;

        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<SiteAnalyticsViewModel>());
        PrintCommand = ReactiveCommand.CreateFromTask(PrintAsync);
        BeginLoading();
    }

    #region State

    [Reactive] public string ProjectName { get; set; } = string.Empty;
    [Reactive] public string CostText { get; set; } = string.Empty;
    [Reactive] public string RevenueText { get; set; } = string.Empty;
    [Reactive] public string MarginText { get; set; } = string.Empty;
    [Reactive] public string MarginPercentText { get; set; } = string.Empty;
    [Reactive] public List<AnalyticsNatureSection> Costs { get; set; } = new();
    [Reactive] public List<AnalyticsNatureSection> Revenues { get; set; } = new();
    [Reactive] public ISeries[] MonthlySeries { get; set; } = Array.Empty<ISeries>();
    /// <summary>
    /// Placeholder axes shown before loading; BuildChart replaces both arrays.
    /// </summary>
    [Reactive] public Axis[] XAxes { get; set; } = { new Axis() };
    [Reactive] public Axis[] YAxes { get; set; } = { new Axis { MinLimit = 0 } };
    [Reactive] public bool HasChartData { get; set; }
    [Reactive] public string ChartTitle { get; set; } = string.Empty;

    #endregion

    #region Commands

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintCommand { get; }

    /// <summary>Le rapport chargé, partagé avec l'impression.</summary>
    private SiteAnalyticsReportDto? _report;

    #endregion

    #region Loading

    protected override async Task OnLoadAsync()
    {
        var report = await _analytics.GetReportAsync(_context.Project);
        // Kept for PrintAsync; while this is null, the print command returns without doing
        // anything.
        _report = report;

        ProjectName = report.ProjectName;
        CostText = Money.Format(report.CostTotal);
        RevenueText = Money.Format(report.RevenueTotal);
        MarginText = Money.Format(report.Margin);
        // A null MarginPercent, a margin with no percentage, is shown as an em dash instead of a
        // number.
        MarginPercentText = report.MarginPercent is { } pct
            ? FrenchTypography.PercentCompact(pct)
            : "—";

        Costs = report.Costs.Select(nature => new AnalyticsNatureSection(nature)).ToList();
        Revenues = report.Revenues.Select(nature => new AnalyticsNatureSection(nature)).ToList();
        // The localized format string receives report.Year as its only argument.
        ChartTitle = string.Format(LanguageLocalizer.Instance["AnalyticsMonthlyFormat"], report.Year);

        BuildChart(report);
    }

    /// <summary>
    /// Histogramme des coûts réalisés — uniquement les coûts.
    /// </summary>
    private void BuildChart(SiteAnalyticsReportDto report)
    {
        // Looks up a theme color by key and falls back to "#808080" when the theme has no such
        // key, so SKColor.Parse always gets a string.
        static string Tok(string key) =>
            ThemeService.Instance.CurrentTheme.Colors.GetValueOrDefault(key, "#808080");

        var culture = FrenchTypography.French;

        XAxes = new[]
        {
            new Axis
            {
                // Twelve labels, month 1 to 12, using the French culture's abbreviated month
                // names.
                Labels = Enumerable.Range(1, 12).Select(month => culture.DateTimeFormat.GetAbbreviatedMonthName(month)).ToArray(),
                LabelsPaint = new SolidColorPaint(SkiaSharp.SKColor.Parse(Tok("GrayBrush"))),
                TextSize = 11,
            },
        };

        YAxes = new[]
        {
            new Axis
            {
                LabelsPaint = new SolidColorPaint(SkiaSharp.SKColor.Parse(Tok("GrayBrush"))),
                TextSize = 11,
                MinLimit = 0,
                Labeler = value => value.ToString("N0", culture),
            },
        };

        // True only if at least one monthly cost is above zero; all zeros or an empty list gives
        // false.
        HasChartData = report.MonthlyCosts.Any(value => value > 0);
        // With no data, MonthlySeries is left as it was, which is the empty array on a first load.
        if (!HasChartData) return;

        MonthlySeries = new ISeries[]
        {
            new ColumnSeries<decimal>
            {
                // The report's list is passed to the series as is, with no copy or reordering.
                Values = report.MonthlyCosts,
                Name = LanguageLocalizer.Instance["AnalyticsCosts"],
                Fill = new SolidColorPaint(SkiaSharp.SKColor.Parse(Tok("BlueBrush"))),
                MaxBarWidth = 18,
                Rx = 0, Ry = 0,
            },
        };
    }

    #endregion

    #region Print

    private async Task PrintAsync()
    {
        // Guards against printing before a report has been loaded.
        if (_report is null) return;
        try
        {
            await _documents.OpenAsync(_report);
        }
        catch (Exception ex)
        {
            // Catching here lets the command complete normally, and the log records which
            // project's report failed to open.
            AppLog.Error(ex, "État analytique du projet {ProjectId}", _context.Project.Id);
        }
    }

    #endregion
}
