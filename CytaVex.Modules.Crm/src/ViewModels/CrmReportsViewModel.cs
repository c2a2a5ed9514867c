/*
 * Loads CRM reporting figures for a chosen number of days and exposes them to a view as row
 * collections, display strings and LiveCharts series. The constructor wires the refresh and export
 * commands and starts a reload whenever PeriodDays changes after its first value. LoadAsync
 * queries the reporting and agenda services one after another and compares a version counter after
 * each await, so only the newest load writes properties; it then calls BuildCharts. ExportAsync
 * flattens the stage, source and agent rows already on screen into a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Agendas;
using CytaVex.Apps.Module.Crm.Models;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SkiaSharp;

namespace CytaVex.Apps.Module.Crm.ViewModels
{
    public class CrmReportsViewModel : LazyLoadedViewModelBase, IRoutableViewModel
    {
        private readonly ICrmReportingAppService _reporting;
        private readonly IAgendaAppService _agendas;
        /// <summary>
        /// Incremented at the start of every LoadAsync. A load compares its captured value against
        /// this field after awaiting; if they differ, a newer load has started and the older one
        /// returns without writing. Example: load 1 is awaiting, PeriodDays changes and load 2 sets
        /// this to 2, then load 1 resumes with 1 ≠ 2 and stops.
        /// </summary>
        private int _loadVersion;

        [Reactive] public ObservableCollection<SourceRow> Sources { get; set; } = new();
        [Reactive] public ObservableCollection<StageRow> Stages { get; set; } = new();
        [Reactive] public ObservableCollection<AgentRow> Agents { get; set; } = new();
        [Reactive] public bool HasSources { get; set; }
        [Reactive] public bool HasAgents { get; set; }
        [Reactive] public ObservableCollection<LossRow> Losses { get; set; } = new();
        [Reactive] public bool HasLosses { get; set; }

        [Reactive] public ObservableCollection<ViewingRow> Viewings { get; set; } = new();
        [Reactive] public bool HasViewings { get; set; }
        /// <summary>
        /// Before the first load completes, the counts read "0" and the ratios read "—".
        /// </summary>
        [Reactive] public string ViewingsTotalText { get; set; } = "0";
        [Reactive] public string ViewingsWithoutFeedbackText { get; set; } = "0";
        [Reactive] public string ViewingsPerWonText { get; set; } = "—";

        [Reactive] public bool HasAppointments { get; set; }
        [Reactive] public string AppointmentsTotalText { get; set; } = "0";
        [Reactive] public string AppointmentsHonoredText { get; set; } = "0";
        [Reactive] public string AppointmentsMissedText { get; set; } = "0";
        [Reactive] public string AppointmentsOpenText { get; set; } = "0";
        [Reactive] public string MissedRateText { get; set; } = "—";

        [Reactive] public FirstResponseDto FirstResponse { get; set; } = new();
        /// <summary>
        /// These three properties are computed and raise no notifications of their own, so
        /// LoadAsync raises PropertyChanged for them after it replaces FirstResponse.
        /// </summary>
        public string MedianResponseText => FirstResponse.Answered == 0 ? "—" : $"{FirstResponse.MedianHours:N1} {LanguageLocalizer.Instance["Hours"]}";
        public string WithinOneDayText => $"{FirstResponse.WithinOneDayRate:P0}";
        public string NeverAnsweredText => FirstResponse.NeverAnswered.ToString();

        /// <summary>
        /// The number of days back from today that the date-ranged queries cover; setting it
        /// triggers a reload.
        /// </summary>
        [Reactive] public int PeriodDays { get; set; } = 30;
        public IReadOnlyList<int> PeriodOptions { get; } = new[] { 7, 30, 90, 365 };

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
        public ReactiveCommand<Unit, Unit> ExportCommand { get; }

        [Reactive] public ISeries[] StageSeries { get; set; } = Array.Empty<ISeries>();
        [Reactive] public ISeries[] SourceSeries { get; set; } = Array.Empty<ISeries>();
        [Reactive] public Axis[] SourceXAxes { get; set; } = new[] { new Axis() };
        [Reactive] public Axis[] SourceYAxes { get; set; } = new[] { new Axis { MinLimit = 0 } };

        public CrmReportsViewModel(ICrmReportingAppService reporting, IAgendaAppService agendas, IScreen screen = null)
        {
            _reporting = reporting;
            _agendas = agendas;
            HostScreen = screen;

            RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
            ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);

            // WhenAnyValue emits the current value on subscription. Skip(1) drops that emission so
            // construction does not load; the first load comes through OnLoadAsync.
            this.WhenAnyValue(x => x.PeriodDays)
                .Skip(1)
                .Subscribe(days =>
                {
                    // The reload is fire-and-forget; errors are caught inside LoadAsync, and a
                    // load superseded by a newer one discards its results.
                    _ = LoadAsync();
                });

            // Tag the load as in-flight before the shell calls OnLoadAsync.
            BeginLoading();
        }

        public IScreen HostScreen { get; }
        /// <summary>
        /// Each read returns the first five characters of a new GUID, so the value differs on every
        /// access.
        /// </summary>
        public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

        protected override async Task OnLoadAsync() => await LoadAsync();

        private async Task LoadAsync()
        {
            ClearLoadError();
            // Capture this load's version before any await so later checks can detect a newer
            // load.
            var version = ++_loadVersion;
            try
            {
                // Sources, stages and losses are fetched without a date range. Agent activity,
                // viewings and appointments run from PeriodDays ago up to the start of tomorrow,
                // which includes today. First response ends at today's midnight. Example: with 30
                // days, agents cover [today−30, today+1).
                var sources = await _reporting.GetSourcePerformanceAsync();
                var stages = await _reporting.GetStageConversionAsync();
                var agents = await _reporting.GetAgentActivityAsync(DateTime.Now.Date.AddDays(-PeriodDays), DateTime.Now.Date.AddDays(1));
                var losses = await _reporting.GetLossReasonsAsync();
                var response = await _reporting.GetFirstResponseAsync(DateTime.Now.Date.AddDays(-PeriodDays), DateTime.Now.Date);
                // Checked before the first property write, so a superseded load leaves the
                // previous results untouched.
                if (version != _loadVersion) return;

                Sources = new ObservableCollection<SourceRow>(sources.Select(s => new SourceRow(s)));
                Stages = new ObservableCollection<StageRow>(stages.Select(s => new StageRow(s)));
                Agents = new ObservableCollection<AgentRow>(agents.Select(a => new AgentRow(a)));
                Losses = new ObservableCollection<LossRow>(losses.Select(l => new LossRow(l)));
                // HasSources and HasAgents are only set near the end. A load that is superseded
                // after this point leaves them matching the older collections.
                HasLosses = Losses.Count > 0;

                var viewings = await _reporting.GetViewingReportAsync(DateTime.Now.Date.AddDays(-PeriodDays), DateTime.Now.Date.AddDays(1));
                if (version != _loadVersion) return;
                Viewings = new ObservableCollection<ViewingRow>(viewings.Feedback.Select(f => new ViewingRow(f, viewings.TotalViewings)));
                HasViewings = viewings.TotalViewings > 0;
                ViewingsTotalText = viewings.TotalViewings.ToString();
                ViewingsWithoutFeedbackText = viewings.WithoutFeedback.ToString();
                // Zero or negative values show "—". Otherwise "0.#" allows at most one decimal, so
                // 2.5 shows "2.5" and 3.0 shows "3".
                ViewingsPerWonText = viewings.ViewingsPerWonClient <= 0 ? "—" : viewings.ViewingsPerWonClient.ToString("0.#");

                var appointments = await _agendas.GetOutcomeReportAsync(DateTime.Now.Date.AddDays(-PeriodDays), DateTime.Now.Date.AddDays(1));
                if (version != _loadVersion) return;
                HasAppointments = appointments.Total > 0;
                AppointmentsTotalText = appointments.Total.ToString();
                AppointmentsHonoredText = appointments.Honored.ToString();
                AppointmentsMissedText = appointments.Missed.ToString();
                AppointmentsOpenText = appointments.Open.ToString();
                // Open appointments are left out of this check. The rate shows "—" when no
                // appointment was honored or missed. Otherwise MissedRate is shown as a whole
                // percent in the localizer's culture, so 0.25 renders as 25 percent.
                MissedRateText = appointments.Honored + appointments.Missed == 0
                    ? "—"
                    : appointments.MissedRate.ToString("P0", LanguageLocalizer.Instance.Culture);

                FirstResponse = response;
                this.RaisePropertyChanged(nameof(MedianResponseText));
                this.RaisePropertyChanged(nameof(WithinOneDayText));
                this.RaisePropertyChanged(nameof(NeverAnsweredText));

                HasSources = Sources.Count > 0;
                HasAgents = Agents.Count > 0;
                BuildCharts(sources, stages);
            }
            catch (Exception ex)
            {
                // A failure in a superseded load is dropped so it cannot overwrite the newer
                // load's state.
                if (version != _loadVersion) return;
                DisplayError(ex.Message);
                // The exception message is shown raw and also used as a localization key for the
                // load-error display.
                DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
            }
        }

        private void BuildCharts(List<SourcePerformanceDto> sources, List<StageConversionDto> stages)
        {
            // Reads a colour hex string from the current theme, falling back to gray when the key
            // is absent.
            string Tok(string key) => ThemeService.Instance.CurrentTheme.Colors.GetValueOrDefault(key, "#808080");
            string[] palette =
            {
                Tok("GrayBrush"), Tok("BlueBrush"), Tok("SaturatedBlueBrush"), Tok("BrownBrush"), Tok("GreenBrush"), Tok("RedBrush"),
            };

            // Slices with a zero count are removed before indexing, so i counts only the remaining
            // stages. Colours cycle through the six palette entries: the seventh slice reuses
            // gray.
            StageSeries = stages.Where(s => s.AtStage > 0).Select((s, i) => (ISeries)new PieSeries<int>
            {
                Values = new[] { s.AtStage },
                Name = LanguageLocalizer.Instance[s.Status.ToString()],
                Fill = new SolidColorPaint(SKColor.Parse(palette[i % palette.Length])),
                InnerRadius = 55,
                DataLabelsPaint = null,
            }).ToArray();

            // Sources with neither won nor lost clients are dropped. The won series, lost series
            // and X-axis labels are all built from this one list, so bars and labels line up by
            // position.
            var withOutcome = sources.Where(s => s.Won + s.Lost > 0).ToList();
            SourceSeries = new ISeries[]
            {
                new ColumnSeries<int>
                {
                    Name = LanguageLocalizer.Instance["Won"],
                    Values = withOutcome.Select(s => s.Won).ToList(),
                    Fill = new SolidColorPaint(SKColor.Parse(Tok("GreenBrush"))),
                    MaxBarWidth = 22,
                    Rx = 0,
                    Ry = 0,
                },
                new ColumnSeries<int>
                {
                    Name = LanguageLocalizer.Instance["Lost"],
                    Values = withOutcome.Select(s => s.Lost).ToList(),
                    Fill = new SolidColorPaint(SKColor.Parse(Tok("RedBrush"))),
                    MaxBarWidth = 22,
                    Rx = 0,
                    Ry = 0,
                },
            };

            SourceXAxes = new[]
            {
                new Axis
                {
                    Labels = withOutcome.Select(s => LanguageLocalizer.Instance[s.Source.ToString()]).ToArray(),
                    SeparatorsPaint = null,
                    MinStep = 1,
                    ForceStepToMin = true,
                    LabelsRotation = -30,
                    TextSize = 11,
                },
            };
            // Rebuilt with a zero floor so the count axis never starts below zero.
            SourceYAxes = new[] { new Axis { MinLimit = 0 } };
        }

        private async Task ExportAsync()
        {
            // Export reads the collections currently displayed and makes no new fetch. Agent rows
            // put Interactions under "Count" and OwnedClients under "Rate".
            var rows = new List<IReadOnlyList<object>>();
            foreach (var s in Stages)
                rows.Add(new object[] { LanguageLocalizer.Instance["StageConversion"], s.Label, s.Reached, s.PassRateText });
            foreach (var s in Sources)
                rows.Add(new object[] { LanguageLocalizer.Instance["SourcePerformance"], s.Label, s.Total, s.ConversionText });
            foreach (var a in Agents)
                rows.Add(new object[] { LanguageLocalizer.Instance["AgentActivity"], a.UserName, a.Interactions, a.OwnedClients });
            try
            {
                // An export failure is reported through DisplayError and does not reach the
                // command.
                await CsvExporter.ExportAsync("crm-report", new[] { "Report", "Item", "Count", "Rate" }, rows);
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }
    }
}
