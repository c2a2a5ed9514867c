/*
 * Holds the data behind the home screen's apartment-status bar chart. The constructor sets up
 * three fixed status rows with theme legend brushes, plus the axes, and then subscribes to the
 * selected index. Each change of the index fetches counts from the project service and rebuilds
 * one horizontal bar per status. A semaphore runs one rebuild at a time, and the results are
 * published on the UI thread.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Projects;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SkiaSharp;

namespace CytaVex.Modules.Home.Models;

public class ApartmentsData : ReactiveObject
{
    private readonly IProjectAppService _projectAppService;

    /// <summary>
    /// A single slot, so overlapping rebuilds run one after another instead of interleaving their
    /// writes to the series.
    /// </summary>
    private readonly SemaphoreSlim _chartLock = new(1, 1);

    public ApartmentsData(IProjectAppService projectAppService)
    {
        // Starts true so the empty-state overlay stays hidden until the first load reports its
        // totals.
        HasData = true;
        _projectAppService = projectAppService;
        ApartmentsChartSelectedIndex = 0;
        Apartments = new ObservableCollection<ApartmentChartModel>
        {
            new() { Name = Status.Free, Color = ChartColors.LegendBrush("BlueBrush") },
            new() { Name = Status.Hold, Color = ChartColors.LegendBrush("GreenBrush") },
            new() { Name = Status.Sold, Color = ChartColors.LegendBrush("BrownBrush") }
        };

        ApartmentsChartXAxes = new[]
        {
            new Axis
            {
                MinLimit = 0,
                ShowSeparatorLines = true,
                SeparatorsPaint = ChartColors.GridLinePaint,
                LabelsPaint = ChartColors.LabelPaint,
                Labeler = value => value.ToString("0")
            }
        };

        ApartmentsChartYAxes = new[]
        {
            new Axis
            {
                IsVisible = false,
                Labels = null,
                Padding = new LiveChartsCore.Drawing.Padding(0)
            }
        };

        // WhenAnyValue emits the current value on subscribe, so a load starts during construction.
        // SelectMany starts a fetch for every change without cancelling earlier ones, which is why
        // the lock exists.
        this.WhenAnyValue(x => x.ApartmentsChartSelectedIndex)
            .SelectMany(_ => Observable.FromAsync(AdjustApartmentsChartAsync))
            .Subscribe();
    }

    [Reactive] public int ApartmentsChartSelectedIndex { get; set; }

    [Reactive] public ObservableCollection<ApartmentChartModel> Apartments { get; set; }

    [Reactive] public ISeries[] ApartmentsChartSeries { get; set; }

    [Reactive] public Axis[] ApartmentsChartXAxes { get; set; }

    [Reactive] public Axis[] ApartmentsChartYAxes { get; set; }

    // False when every status count is zero — gates the empty-state overlay.
    [Reactive] public bool HasData { get; set; }

    private async Task AdjustApartmentsChartAsync()
    {
        await _chartLock.WaitAsync();
        try
        {
            var seriesList = new List<ISeries>();
            double total = 0;

            var data = await _projectAppService.GetApartmentStatusCountsAsync();

            foreach (var apt in Apartments)
            {
                // A status missing from the returned counts is shown as zero. For example, Free=4
                // and Sold=2 give bars 4, 0 and 2, with a total of 6.
                double value = data.TryGetValue(apt.Name, out var c) ? c : 0;
                total += value;
                // Each status gets its own single-value series so each bar can carry its own fill.
                seriesList.Add(new RowSeries<double>
                {
                    Values = new List<double> { value },
                    Fill = new SolidColorPaint(SKColor.Parse(apt.Color.ToString())),
                    MaxBarWidth = 30,
                    Rx = 0,
                    Ry = 0,
                    Padding = 8,
                });
            }

            var series = seriesList.ToArray();
            bool hasData = total > 0;

            // only touch the chart bindables on the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                ApartmentsChartSeries = series;
                HasData = hasData;
            });
        }
        catch (Exception ex)
        {
            // On failure the previous series and HasData are left unchanged.
            AppLog.Error(ex, "Failed to load apartments chart");
        }
        finally
        {
            // Released in finally so a failed fetch does not block every later rebuild.
            _chartLock.Release();
        }
    }
}
