/*
 * Builds a cash-flow forecast and a monthly treasury narrative for display. Each load calls the
 * forecast service twice. The first call is a plain run used only as the optimistic chart line.
 * The second is a realistic run with observed delays and the parsed low-balance threshold, and it
 * supplies the period rows, totals, warning, low point and the other chart lines. Loads start from
 * the base class's lazy loading, the refresh command, a horizon switch, or a throttled reaction to
 * edits of the assumptions. A shared counter makes any superseded load drop its results. The
 * narrative is produced on demand, its facts are kept, and they can later be printed with the
 * current assumptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Treasury;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using CytaVex.Modules.Accounting.Services;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SkiaSharp;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Plan de trésorerie prévisionnel, par semaine ou par mois, avec les
/// scénarios optimiste, réaliste et prudent.
/// </summary>
public class CashFlowForecastViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    /// <summary>
    /// Forecast service, called twice per load with differing requests.
    /// </summary>
    private readonly ICashFlowForecastAppService _forecast;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// Facts from the last successful narrative; null until one succeeds, and while null printing
    /// does nothing.
    /// </summary>
    private TreasuryMonthlyFactsDto? _lastFacts;
    /// <summary>
    /// Incremented at the start of each load and compared after its awaits, so only the newest load
    /// publishes. Example: load 1 starts, an edit starts load 2, then load 1 finishes; 1 differs
    /// from 2, so load 1 returns without touching any property.
    /// </summary>
    private int _loadVersion;

    public CashFlowForecastViewModel(ICashFlowForecastAppService forecast, IEntityUi entityUi, IScreen? screen = null)
    {
        _forecast = forecast;
        _entityUi = entityUi;
        // With no screen given, the null-forgiving operator stores null as is, so HostScreen can
        // be null.
        HostScreen = screen!;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // Flips the row's own expansion flag; no reload is involved.
        ToggleBucketCommand = ReactiveCommand.Create<CashFlowBucketRow>(bucket => bucket.IsExpanded = !bucket.IsExpanded);
        OpenLineCommand = ReactiveCommand.CreateFromTask<CashFlowLineRow>(OpenAsync);
        ShowWeeksCommand = ReactiveCommand.CreateFromTask(() => SetHorizonAsync(ForecastHorizon.Weeks));
        ShowMonthsCommand = ReactiveCommand.CreateFromTask(() => SetHorizonAsync(ForecastHorizon.Months));
        GenerateNarrativeCommand = ReactiveCommand.CreateFromTask(GenerateNarrativeAsync);
        PrintNarrativeCommand = ReactiveCommand.CreateFromTask(PrintNarrativeAsync);

        // Toute modification des hypothèses recalcule le plan après 250 ms
        // sans nouvelle saisie, sur le thread UI.
        this.WhenAnyValue(x => x.CautiousPercent, x => x.CautiousDelayWeeks, x => x.LowThresholdText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => LoadAsync());

        // Called after the commands and the assumption subscription exist. Skip(1) drops the
        // subscription's initial value, so construction alone does not queue a second load; the
        // task returned by LoadAsync is discarded there because LoadAsync catches its own
        // exceptions.
        BeginLoading();
    }

    public IScreen HostScreen { get; }
    /// <summary>
    /// Each read returns the first five characters of a fresh Guid, so the segment differs on every
    /// call.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    /// <summary>
    /// Lazy-load hook; it runs the same LoadAsync as the refresh command.
    /// </summary>
    protected override Task OnLoadAsync() => LoadAsync();

    [Reactive] public ObservableCollection<CashFlowBucketRow> Buckets { get; set; } = new();
    [Reactive] public ForecastHorizon Horizon { get; set; } = ForecastHorizon.Weeks;
    /// <summary>
    /// Computed flags are not notified by the Reactive weaver; SetHorizonAsync and Raise notify
    /// them by hand.
    /// </summary>
    public bool IsWeekly => Horizon == ForecastHorizon.Weeks;
    public bool IsMonthly => Horizon == ForecastHorizon.Months;

    [Reactive] public decimal CautiousPercent { get; set; }
    [Reactive] public int CautiousDelayWeeks { get; set; } = 4;
    /// <summary>
    /// Only a strictly positive percent counts as cautious; zero or a negative value turns the
    /// cautious alert off.
    /// </summary>
    public bool IsCautious => CautiousPercent > 0m;
    [Reactive] public string OpeningBalanceText { get; set; } = "0";
    [Reactive] public string CalculatedAtText { get; set; } = string.Empty;
    [Reactive] public string TotalInflowsText { get; set; } = "0";
    [Reactive] public string TotalOutflowsText { get; set; } = "0";
    [Reactive] public string WarningText { get; set; } = string.Empty;
    public bool HasWarning => !string.IsNullOrWhiteSpace(WarningText);
    /// <summary>
    /// Reads the collection present at the time; LoadAsync replaces it wholesale and Raise then
    /// notifies this flag.
    /// </summary>
    public bool HasBuckets => Buckets.Count > 0;
    [Reactive] public string ErrorMessage { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<CashFlowBucketRow, Unit> ToggleBucketCommand { get; }
    public ReactiveCommand<CashFlowLineRow, Unit> OpenLineCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowWeeksCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowMonthsCommand { get; }
    public ReactiveCommand<Unit, Unit> GenerateNarrativeCommand { get; }
    public ReactiveCommand<Unit, Unit> PrintNarrativeCommand { get; }

    /// <summary>
    /// Narrates the year and month of NarrativeMonth; its day is ignored. The service is resolved
    /// on each call. On failure the previous text and facts stay in place and only ErrorMessage
    /// changes.
    /// </summary>
    private async Task GenerateNarrativeAsync()
    {
        IsNarrating = true;
        try
        {
            var service = CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider.ResolveService<CytaVex.Modules.Accounting.Services.ITreasuryNarrativeService>();
            var narrative = await service.NarrateAsync(NarrativeMonth.Year, NarrativeMonth.Month);
            NarrativeText = narrative.Text;
            _lastFacts = narrative.Facts;
            NarrativeFacts = narrative.Facts.Facts
                .Select(fact => new CytaVex.Modules.Accounting.Services.MonthlyFactRow(fact))
                .ToList();
            // HasNarrative depends on NarrativeText, so it is notified here; Raise in the finally
            // block notifies it again along with the other flags.
            this.RaisePropertyChanged(nameof(HasNarrative));
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Narratif mensuel de trésorerie");
            // The exception message is used as a localization key.
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
        }
        finally
        {
            IsNarrating = false;
            Raise();
        }
    }

    /// <summary>
    /// L'édition de l'état réimprime les chiffres agrégés déjà obtenus et le
    /// texte affiché : aucun recalcul.
    /// </summary>
    private async Task PrintNarrativeAsync()
    {
        // Printing needs facts from an earlier narrative; nothing happens before the first
        // success.
        if (_lastFacts is null)
        {
            return;
        }

        try
        {
            var documents = CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider
                .ResolveService<CytaVex.Treasury.ITreasuryReportDocumentService>();
            // The document uses the stored facts and the displayed text, but the assumptions as
            // they are now, which may have changed since narration; an empty threshold prints as a
            // dash. Failures are logged only, with no message shown.
            await documents.OpenAsync(new CytaVex.Treasury.TreasuryReportInputDto
            {
                Year = _lastFacts.Year,
                Month = _lastFacts.Month,
                NarrativeText = NarrativeText,
                Facts = _lastFacts,
                AssumptionsText = string.Format(
                    LanguageLocalizer.Instance["ForecastAssumptionsFormat"],
                    CautiousPercent,
                    CautiousDelayWeeks,
                    string.IsNullOrWhiteSpace(LowThresholdText) ? "—" : LowThresholdText)
            });
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "État mensuel de trésorerie");
        }
    }

    private async Task SetHorizonAsync(ForecastHorizon horizon)
    {
        // Selecting the horizon already shown neither notifies nor reloads.
        if (Horizon == horizon)
        {
            return;
        }

        Horizon = horizon;
        this.RaisePropertyChanged(nameof(IsWeekly));
        this.RaisePropertyChanged(nameof(IsMonthly));
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Captured before any await so that this load can tell whether a newer one has begun.
        var version = ++_loadVersion;
        ClearLoadError();
        try
        {
            ErrorMessage = string.Empty;
            // Le seuil est saisi en format français : espaces retirés et
            // virgule convertie en point avant lecture en culture invariante.
            var thresholdValue = decimal.TryParse(
                LowThresholdText.Replace(" ", string.Empty).Replace(",", "."),
                System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture,
                out var parsedThreshold)
                    ? parsedThreshold
                    : (decimal?)null;
            // The threshold text becomes a decimal after spaces are removed and commas are turned
            // into points: "1 500,50" gives 1500.50, while "1.500,50" becomes "1.500.50", fails,
            // and gives null, as does empty text. This first request carries neither delays nor
            // threshold and feeds only the optimistic line.
            var optimistic = await _forecast.BuildAsync(new CashFlowForecastRequestDto
            {
                Horizon = Horizon,
                CautiousPercent = CautiousPercent,
                CautiousDelayWeeks = CautiousDelayWeeks
            });
            // The realistic result drives the rows, totals, warning and low point.
            var dto = await _forecast.BuildAsync(new CashFlowForecastRequestDto
            {
                Horizon = Horizon,
                CautiousPercent = CautiousPercent,
                CautiousDelayWeeks = CautiousDelayWeeks,
                // Le scénario réaliste applique en plus les retards observés
                // et le seuil bas saisi.
                ApplyObservedDelays = true,
                LowBalanceThreshold = thresholdValue
            });
            // Checked only after both builds, so a superseded load still costs two service calls
            // but changes nothing.
            if (version != _loadVersion)
            {
                return;
            }

            BuildScenarioChart(optimistic, dto, thresholdValue);

            var culture = LanguageLocalizer.Instance.Culture;
            // A new collection is assigned rather than edited, so bindings see one property
            // change.
            Buckets = new ObservableCollection<CashFlowBucketRow>(
                dto.Buckets.Select(bucket => new CashFlowBucketRow(bucket)));
            OpeningBalanceText = Money.Format(dto.OpeningBalance);
            // Fixed day-first pattern, using the localizer's culture.
            CalculatedAtText = dto.CalculatedAt.ToString("dd/MM/yyyy HH:mm", culture);
            TotalInflowsText = Money.Format(dto.TotalInflows);
            TotalOutflowsText = Money.Format(dto.TotalOutflows);
            // L'alerte distingue le scénario de base de l'enveloppe prudente :
            // cette dernière n'apparaît que si le découvert n'est atteint
            // qu'avec les hypothèses prudentes activées.
            var firstNegative = dto.FirstNegativeBucket;
            // A base-scenario overdraft takes precedence. The cautious alert needs CautiousPercent
            // above zero, so a delay in weeks alone never raises it. The balance is known at each
            // period's close, so the warning names the last day of the first negative period.
            WarningText = firstNegative is not null
                ? string.Format(LanguageLocalizer.Instance["CashFlowNegativeFormat"], firstNegative.End.ToString("dd/MM/yyyy", culture))
                : dto.FirstCautiousNegativeBucket is not null && IsCautious
                    ? string.Format(LanguageLocalizer.Instance["CashFlowCautiousNegativeFormat"],
                        dto.FirstCautiousNegativeBucket.End.ToString("dd/MM/yyyy", culture))
                    : string.Empty;
            // Notifies all computed flags once every backing value has been set.
            Raise();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Plan de trésorerie");
            // A superseded failure is still logged but shows nothing, so it cannot hide the newer
            // load's state.
            if (version != _loadVersion)
            {
                return;
            }
            // The same localized message goes both to ErrorMessage and to the base class's
            // load-error display.
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
            Raise();
            DisplayLoadError(LanguageLocalizer.Instance[exception.Message]);
        }
    }

    /// <summary>
    /// Notifies every computed flag in one pass; a new computed property must be added to this list
    /// or its bindings will go stale.
    /// </summary>
    private void Raise()
    {
        foreach (var name in new[] { nameof(HasBuckets), nameof(HasWarning), nameof(HasError), nameof(IsCautious),
                     nameof(IsWeekly), nameof(IsMonthly), nameof(HasLowPoint), nameof(HasNarrative) })
        {
            this.RaisePropertyChanged(name);
        }
    }

    /// <summary>
    /// Le scénario réaliste est dessiné entre l'optimiste et la ligne prudente.
    /// Le premier point sous le seuil saisi est signalé.
    /// </summary>
    [Reactive] public string LowThresholdText { get; set; } = string.Empty;
    /// <summary>
    /// Empty until the first chart with data; each axis array starts with one default axis.
    /// </summary>
    [Reactive] public ISeries[] ScenarioSeries { get; set; } = Array.Empty<ISeries>();
    [Reactive] public Axis[] ScenarioXAxes { get; set; } = { new() };
    [Reactive] public Axis[] ScenarioYAxes { get; set; } = { new() };
    [Reactive] public bool HasScenarioChart { get; set; }
    [Reactive] public string LowPointText { get; set; } = string.Empty;
    public bool HasLowPoint => !string.IsNullOrEmpty(LowPointText);

    /// <summary>Production du narratif mensuel encadré par les faits.</summary>
    [Reactive] public DateTime NarrativeMonth { get; set; } = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    [Reactive] public bool IsNarrating { get; set; }
    [Reactive] public string NarrativeText { get; set; } = string.Empty;
    public bool HasNarrative => !string.IsNullOrEmpty(NarrativeText);
    [Reactive] public List<MonthlyFactRow> NarrativeFacts { get; set; } = new();

    private void BuildScenarioChart(CashFlowForecastDto optimistic, CashFlowForecastDto realistic, decimal? threshold)
    {
        // Looks up a theme color by key, falling back to mid gray when the key is absent.
        string Tok(string key) => ThemeService.Instance.CurrentTheme.Colors.GetValueOrDefault(key, "#808080");
        // Each series copies its values into an array, draws a 2-pixel line with no fill, and
        // marks points with size-5 geometry.
        ISeries Line(string labelKey, string colorKey, IEnumerable<decimal> values) => new LineSeries<decimal>
        {
            Name = LanguageLocalizer.Instance[labelKey],
            Values = values.ToArray(),
            Stroke = new SolidColorPaint(SKColor.Parse(Tok(colorKey))) { StrokeThickness = 2 },
            Fill = null,
            GeometrySize = 5
        };
        // False when there are no periods or when both totals are exactly zero. In that case the
        // series and axes from the previous build are kept, while LowPointText is still updated.
        HasScenarioChart = realistic.Buckets.Count > 0 &&
                           (realistic.TotalInflows != 0 || realistic.TotalOutflows != 0);
        // Comes from the realistic run, which is the only request that carries the threshold.
        var low = realistic.FirstBelowThresholdBucket;
        LowPointText = low is null
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance["ForecastLowPointFormat"], low.Label, Money.Format(low.ClosingBalance));

        if (HasScenarioChart)
        {
        // The cautious line reads CautiousClosingBalance from the realistic periods, so two of the
        // three lines come from the same result.
        ScenarioSeries =
        [
            Line("ForecastOptimistic", "GreenBrush", optimistic.Buckets.Select(bucket => bucket.ClosingBalance)),
            Line("ForecastRealistic", "BlueBrush", realistic.Buckets.Select(bucket => bucket.ClosingBalance)),
            Line("ForecastCautious", "GoldBrush", realistic.Buckets.Select(bucket => bucket.CautiousClosingBalance))
        ];
        ScenarioXAxes = new[]
        {
            new Axis
            {
                // Labels come from the realistic periods only, and every line is plotted against
                // them.
                Labels = realistic.Buckets.Select(bucket => bucket.Label).ToArray(),
                LabelsPaint = new SolidColorPaint(SKColor.Parse(Tok("GrayBrush"))),
                TextSize = 10
            }
        };
        ScenarioYAxes = new[]
        {
            new Axis
            {
                LabelsPaint = new SolidColorPaint(SKColor.Parse(Tok("GrayBrush"))),
                TextSize = 10,
                Labeler = value => value.ToString("N0", CytaVex.Formatting.FrenchTypography.French)
            }
        };
        }
    }

    private async Task OpenAsync(CashFlowLineRow row)
    {
        // Rows that cannot be opened are ignored.
        if (!row.CanOpen)
        {
            return; // Libellé nu : rien à ouvrir.
        }

        // The detail view is chosen from the entity kind and id carried by the row's DTO.
        await _entityUi.OpenDetailAsync(new EntityRef(row.Dto.EntityKind, row.Dto.EntityId));
    }
}
