/*
 * A dashboard of nightly-rental performance over a chosen period. Editing From or To, or using one
 * of the period commands, reloads the figures from INightlyPerformanceService. A version counter
 * keeps only the newest result. The loaded DTO is kept in _dashboard, and the text properties are
 * computed from it. Because those properties are not reactive, each load raises their change
 * notifications by hand and rebuilds the rows and the monthly occupancy chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Listings.Analytics;
using CytaVex.Modularity;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SkiaSharp;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Page "NightlyDashboard": how the nightly listings did over a period — occupancy, revenue,
/// stays, cancellations, seasons, the busiest and quietest listing, month by month and per listing.
/// </summary>
public class NightlyDashboardViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    private readonly INightlyPerformanceService _performance;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// Starts empty so the text and chart properties can be read before the first load completes.
    /// </summary>
    private NightlyDashboardDto _dashboard = new();
    /// <summary>
    /// Incremented at the start of every load; a result is applied only if no newer load has
    /// started since.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// The screen is optional, so HostScreen can be null.
    /// </summary>
    public NightlyDashboardViewModel(INightlyPerformanceService performance, IEntityUi entityUi, IScreen screen = null)
    {
        _performance = performance;
        _entityUi = entityUi;
        HostScreen = screen;
        var today = DateTime.Today;
        // The period starts as the current calendar year.
        From = new DateTime(today.Year, 1, 1);
        To = new DateTime(today.Year, 12, 31);

        RefreshCommand = ReactiveCommand.CreateFromTask(() => WhileLoadingAsync(OnLoadAsync));
        ThisYearCommand = ReactiveCommand.Create(() => SetPeriod(new DateTime(today.Year, 1, 1), new DateTime(today.Year, 12, 31)));
        LastYearCommand = ReactiveCommand.Create(() => SetPeriod(new DateTime(today.Year - 1, 1, 1), new DateTime(today.Year - 1, 12, 31)));
        // Twelve months ending today, inclusive: if today is the 15th, the period starts on the
        // 16th of the same month a year earlier.
        TwelveMonthsCommand = ReactiveCommand.Create(() => SetPeriod(today.AddMonths(-12).AddDays(1), today));
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        OpenListingCommand = ReactiveCommand.CreateFromTask<NightlyRow>(OpenListingAsync);

        // A date picked by hand reloads the period once both ends are set.
        this.WhenAnyValue(x => x.From, x => x.To).Skip(1)
            .Where(period => period.Item1 is not null && period.Item2 is not null)
            .Subscribe(period => { _ = WhileLoadingAsync(OnLoadAsync); });
        BeginLoading();
    }

    public string UrlPathSegment => "nightly-dashboard";
    public IScreen HostScreen { get; }

    [Reactive] public DateTime? From { get; set; }
    [Reactive] public DateTime? To { get; set; }

    [Reactive] public List<NightlyRow> Rows { get; private set; } = [];
    [Reactive] public ISeries[] MonthlySeries { get; private set; } = [];
    [Reactive] public Axis[] XAxes { get; private set; } = [new Axis()];
    [Reactive] public Axis[] YAxes { get; private set; } = [new Axis()];

    /// <summary>
    /// Both of these are computed, so OnLoadAsync raises them by hand after each load.
    /// </summary>
    public bool HasRows => Rows.Count > 0;
    public bool HasChart => _dashboard.Months.Count > 0;

    /// <summary>
    /// A null occupancy shows as an em dash.
    /// </summary>
    public string OccupancyText => _dashboard.OccupancyPercent is { } p ? FrenchTypography.PercentCompact(p) : "—";
    public string NightsText => string.Format(LanguageLocalizer.Instance["NightlyNightsFormat"], _dashboard.NightsOccupied, _dashboard.NightsOffered);
    public string RevenueText => Money.Format(_dashboard.Revenue);
    public string StaysText => Plural.Sentence(_dashboard.StayCount, "NightlyStayOne", "NightlyStayMany");
    /// <summary>
    /// With no cancellations only a dash is shown. Otherwise the count sentence is followed by the
    /// cancelled value.
    /// </summary>
    public string CancelledText => _dashboard.CancelledCount == 0
        ? "—"
        : Plural.Sentence(_dashboard.CancelledCount, "NightlyCancelledOne", "NightlyCancelledMany") + " · " + Money.Format(_dashboard.CancelledValue);

    public bool HasSeason => _dashboard.FullestSeason is not null;

    /// <summary>The fullest and the emptiest season, with their occupancy.</summary>
    public string SeasonText => _dashboard.FullestSeason is not { } fullest
        ? string.Empty
        : SeasonLine(fullest) + (_dashboard.EmptiestSeason is { } emptiest && emptiest != fullest ? " · " + SeasonLine(emptiest) : string.Empty);

    public string BusiestText => _dashboard.Busiest is { } busiest
        ? LanguageLocalizer.Instance["NightlyBusiest"] + " : " + busiest.Name + " (" + Percent(busiest.OccupancyPercent) + ")"
        : string.Empty;

    public string QuietestText => _dashboard.Quietest is { } quietest
        ? LanguageLocalizer.Instance["NightlyQuietest"] + " : " + quietest.Name + " (" + Percent(quietest.OccupancyPercent) + ")"
        : string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> ThisYearCommand { get; }
    public ReactiveCommand<Unit, Unit> LastYearCommand { get; }
    public ReactiveCommand<Unit, Unit> TwelveMonthsCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<NightlyRow, Unit> OpenListingCommand { get; }

    /// <summary>
    /// Does nothing until both dates are set. Dates are passed without their time of day.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        if (From is not { } from || To is not { } to)
            return;

        // Example: SetPeriod sets From and then To, which starts load 1 and then load 2. If load 1
        // returns last, 1 != 2 and its result is dropped.
        var version = ++_loadVersion;
        var dashboard = await _performance.GetAsync(from.Date, to.Date);
        // Setting a period changes From and To one after the other; only the latest load is shown.
        if (version != _loadVersion)
            return;
        _dashboard = dashboard;
        Rows = _dashboard.Properties.Select(p => new NightlyRow(p)).ToList();
        BuildChart();
        // Every property computed from _dashboard must be in this list, or the view keeps showing
        // the previous period's value.
        foreach (var name in new[] { nameof(HasRows), nameof(HasChart), nameof(OccupancyText), nameof(NightsText), nameof(RevenueText),
                     nameof(StaysText), nameof(CancelledText), nameof(HasSeason), nameof(SeasonText), nameof(BusiestText), nameof(QuietestText) })
            this.RaisePropertyChanged(name);
    }

    private void SetPeriod(DateTime from, DateTime to)
    {
        From = from;
        To = to;
    }

    /// <summary>
    /// Rebuilds the series and both axes as new arrays, so the reactive setters notify the chart.
    /// </summary>
    private void BuildChart()
    {
        // Reads a colour from the current theme by key; a missing key falls back to mid grey.
        string Tok(string key) => ThemeService.Instance.CurrentTheme.Colors.GetValueOrDefault(key, "#808080");
        MonthlySeries =
        [
            new ColumnSeries<decimal>
            {
                Name = LanguageLocalizer.Instance["NightlyOccupancy"],
                Values = _dashboard.Months.Select(m => m.OccupancyPercent ?? 0m).ToArray(),
                Fill = new SolidColorPaint(SKColor.Parse(Tok("BlueBrush"))),
            }
        ];
        XAxes = [new Axis { Labels = _dashboard.Months.Select(m => m.Label).ToArray(), LabelsPaint = new SolidColorPaint(SKColor.Parse(Tok("GrayBrush"))), TextSize = 10 }];
        // The scale is fixed at 0–100. The labeler rounds to a whole number, so 42.6 shows as "43
        // %".
        YAxes = [new Axis { MinLimit = 0, MaxLimit = 100, LabelsPaint = new SolidColorPaint(SKColor.Parse(Tok("GrayBrush"))), TextSize = 10, Labeler = value => value.ToString("0") + " %" }];
    }

    private async Task ExportAsync()
    {
        try
        {
            // The header order must match the order of values in each row array below. Occupancy
            // is exported as the raw decimal, not the formatted text.
            await CsvExporter.ExportAsync(
                "nuitees",
                ["Annonce", "Ville", "Occupation", "Nuits occupees", "Nuits offertes", "Chiffre", "Sejours", "Annulations"],
                Rows.Select<NightlyRow, object[]>(r => [
                    r.Name, r.City, r.Dto.OccupancyPercent, r.Dto.NightsOccupied, r.Dto.NightsOffered,
                    r.Dto.Revenue, r.Dto.StayCount, r.Dto.CancelledCount
                ]));
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private async Task OpenListingAsync(NightlyRow row)
    {
        // Does nothing for a null row, or when the entity UI cannot open listings.
        if (row is null || !_entityUi.CanOpen("listing")) return;
        await _entityUi.OpenDetailAsync(new EntityRef("listing", row.ListingId));
    }

    private static string Percent(decimal? value) => value is { } p ? FrenchTypography.PercentCompact(p) : "—";

    private static string SeasonLine(NightlySeasonDto season) => season.Name + " " + Percent(season.OccupancyPercent);
}
