/*
 * Turns each report snapshot from the view-model into data for four cartesian charts: two bar
 * charts and two line charts. The constructor subscribes to the view-model's Report property, and
 * every value it emits goes to UpdateCharts. That method replaces each chart's Series, XAxes and
 * YAxes with new objects. Every chart uses bucket position as the X coordinate and shows the
 * bucket names as X-axis labels.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CytaVex.Apps.Module.Crm.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using SkiaSharp;

namespace CytaVex.Apps.Module.Crm.Views;

/// <summary>
/// Reports view code-behind. Builds the four LiveCharts axes (pipeline bars,
/// per-owner bars, monthly deals line, interactions-by-day line) reactively
/// from the view-model's <see cref="CrmReportsViewModel.Report"/> observable.
/// </summary>
public partial class CrmReportsPage : ReactiveUserControl<CrmReportsViewModel>
{
    public CrmReportsPage()
    {
        // This must run before the subscription below, because that subscription can call
        // UpdateCharts right away, and UpdateCharts writes to the named chart controls.
        InitializeComponent();

        // WhenAnyValue emits the current Report value first and then each later change, so the
        // charts are also filled from a report that already exists when the page is built.
        ViewModelHandle().WhenAnyValue(v => v.Report)
            .Subscribe(UpdateCharts);
    }

    /// <summary>
    /// Recompute every <see cref="LiveCharts"/> series from the supplied
    /// report snapshot. Idempotent — overwrites the axes in place so the
    /// existing <c>CartesianChart</c> bindings repaint on the next frame.
    /// </summary>
    private void UpdateCharts(CytaVex.Domain.DomainModels.CrmReportSnapshot? r)
    {
        // If the report is null, the method returns and the charts keep whatever series and axes
        // they last had.
        if (r is null) return;

        // Pipeline by stage — a single bar series over the stages.
        _pipelineChart.Series = new ISeries[]
        {
            new ColumnSeries<ObservablePoint>
            {
                // The bucket's position in the enumeration becomes its X value. For example,
                // stages {Lead: 500, Won: 1200} give the points (0, 500) and (1, 1200).
                Values     = new ObservableCollection<ObservablePoint>(
                                r.PipelineByStage.Select((kvp, i) => new ObservablePoint(i, kvp.Value))),
                Name       = "Value",
                Fill       = new SolidColorPaint(SKColor.Parse("#2B6CA3")),
                MaxBarWidth = 36
            }
        };
        _pipelineChart.XAxes = new[]
        {
            new Axis
            {
                // The labels come from a second pass over the same collection, so label i matches
                // bar i only if both passes return the entries in the same order. In the example
                // above, the labels are ["Lead", "Won"].
                Labels         = r.PipelineByStage.Select(k => k.Key).ToArray(),
                LabelsRotation = 0,
                LabelsPaint    = new SolidColorPaint(SKColor.Parse("#5A6473"))
            }
        };
        _pipelineChart.YAxes = new[]
        {
            new Axis { LabelsPaint = new SolidColorPaint(SKColor.Parse("#5A6473")) }
        };

        // Per-owner leaderboard.
        _perOwnerChart.Series = new ISeries[]
        {
            new ColumnSeries<ObservablePoint>
            {
                // Each owner's TotalValue becomes one bar, placed by its position in
                // PerOwnerStats. Bars are not sorted here.
                Values     = new ObservableCollection<ObservablePoint>(
                                r.PerOwnerStats.Select((s, i) => new ObservablePoint(i, s.TotalValue))),
                Name       = "Value",
                Fill       = new SolidColorPaint(SKColor.Parse("#2E7D32")),
                MaxBarWidth = 36
            }
        };
        _perOwnerChart.XAxes = new[]
        {
            new Axis
            {
                // The 15-degree tilt gives longer user names more room than the zero-rotation
                // labels on the other charts.
                Labels         = r.PerOwnerStats.Select(o => o.UserName).ToArray(),
                LabelsRotation = 15,
                LabelsPaint    = new SolidColorPaint(SKColor.Parse("#5A6473"))
            }
        };
        _perOwnerChart.YAxes = new[]
        {
            new Axis { LabelsPaint = new SolidColorPaint(SKColor.Parse("#5A6473")) }
        };

        // Monthly deal count line.
        _monthlyDealsChart.Series = new ISeries[]
        {
            new LineSeries<ObservablePoint>
            {
                // Fill is null, so no area is drawn under the line. GeometrySize 0 hides the point
                // markers, leaving only the 3-pixel stroke.
                Values      = new ObservableCollection<ObservablePoint>(
                                 r.MonthlyDeals.Select((kvp, i) => new ObservablePoint(i, kvp.Value))),
                Name        = "Deals / month",
                Fill        = null,
                Stroke      = new SolidColorPaint(SKColor.Parse("#9135AA"), 3),
                GeometrySize = 0
            }
        };
        _monthlyDealsChart.XAxes = new[]
        {
            new Axis
            {
                Labels         = r.MonthlyDeals.Select(k => k.Key).ToArray(),
                LabelsRotation = 0,
                LabelsPaint    = new SolidColorPaint(SKColor.Parse("#5A6473"))
            }
        };
        _monthlyDealsChart.YAxes = new[]
        {
            new Axis { LabelsPaint = new SolidColorPaint(SKColor.Parse("#5A6473")) }
        };

        // Interactions by day-of-week line.
        _interactionsByDayChart.Series = new ISeries[]
        {
            new LineSeries<ObservablePoint>
            {
                // As with the other charts, a bucket's X position is its index, so the order of
                // InteractionsByDay sets the left-to-right order of days.
                Values      = new ObservableCollection<ObservablePoint>(
                                 r.InteractionsByDay.Select((kvp, i) => new ObservablePoint(i, kvp.Value))),
                Name        = "Interactions",
                Fill        = null,
                Stroke      = new SolidColorPaint(SKColor.Parse("#EF6C00"), 3),
                GeometrySize = 0
            }
        };
        _interactionsByDayChart.XAxes = new[]
        {
            new Axis
            {
                Labels         = r.InteractionsByDay.Select(k => k.Key).ToArray(),
                LabelsRotation = 0,
                LabelsPaint    = new SolidColorPaint(SKColor.Parse("#5A6473"))
            }
        };
        // Each Y axis gets only a label paint, so its range comes from the series values.
        _interactionsByDayChart.YAxes = new[]
        {
            new Axis { LabelsPaint = new SolidColorPaint(SKColor.Parse("#5A6473")) }
        };
    }
}
