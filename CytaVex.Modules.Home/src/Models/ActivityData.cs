/*
 * Builds an income-versus-expenses column chart from cashier transactions for a chosen period.
 * Changing ActivityChartSelectedIndex triggers LoadAsync. LoadAsync gets date buckets from
 * BuildBuckets, fetches every transaction in their combined range, and sums each bucket. It then
 * publishes new axes, series and HasData on the UI thread. Index 0 gives the months of the current
 * year, 2 gives the last seven days, and any other value gives calendar weeks of the current
 * month.
 */
namespace CytaVex.Modules.Home.Models;

using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Cashiers;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;

public class ActivityData : ReactiveObject
{
    private readonly ICashierAppService _cashierAppService;

    // Serializes reloads so a stale one can never overwrite a newer one.
    private readonly SemaphoreSlim _chartLock = new(initialCount: 1, maxCount: 1);

    [Reactive] public ISeries[] ActivityChartSeries { get; set; } = [];
    [Reactive] public bool HasData { get; set; } = true;
    [Reactive] public Axis[] ActivityChartXAxes { get; set; }
    [Reactive] public Axis[] ActivityChartYAxes { get; set; }
    [Reactive] public int ActivityChartSelectedIndex { get; set; }

    public ActivityData(ICashierAppService cashierAppService)
    {
        _cashierAppService = cashierAppService;
        // Set before the subscription below; WhenAnyValue emits the current value on subscribe, so
        // the first load uses the weekly view.
        ActivityChartSelectedIndex = 1;

        ActivityChartXAxes =
        [
            new Axis
            {
                SeparatorsPaint = null,
                LabelsPaint = ChartColors.LabelPaint
            }
        ];

        ActivityChartYAxes =
        [
            new Axis
            {
                SeparatorsPaint = ChartColors.GridLinePaint,
                LabelsPaint = ChartColors.LabelPaint,
                MinLimit = 0
            }
        ];

        // SelectMany starts a load on every change without cancelling earlier ones, so several
        // LoadAsync calls can queue on _chartLock.
        this.WhenAnyValue(x => x.ActivityChartSelectedIndex)
            .SelectMany(_ => Observable.FromAsync(LoadAsync))
            .Subscribe();
    }

    private async Task LoadAsync()
    {
        await _chartLock.WaitAsync();

        try
        {
            // Read after the lock is taken, so each load uses the index current at that moment.
            var buckets = BuildBuckets(ActivityChartSelectedIndex);

            // Buckets are contiguous and never empty for any index, so first Start and last End
            // cover the whole fetched range.
            var from = buckets.First().Start;
            var to = buckets.Last().End;

            var transactions = await _cashierAppService.GetCashiersInPeriodAsync(from, to);

            var income = new List<double>();
            var expenses = new List<double>();

            foreach (var bucket in buckets)
            {
                // Buckets are half-open [Start, End), so a transaction exactly at midnight counts
                // in the later bucket; removed entries are skipped.
                var items = transactions.Where(t => !t.IsRemoved && t.Date >= bucket.Start && t.Date < bucket.End).ToList();

                // A null Amount counts as 0; transaction types outside these two pairs appear in
                // neither series.
                income.Add((double)items.Where(t => t.TransactionType is TransactionType.Income or TransactionType.ReceivedPayment)
                    .Sum(t => t.Amount ?? 0));

                expenses.Add((double)items.Where(t => t.TransactionType is TransactionType.Rent or TransactionType.Tickets)
                    .Sum(t => t.Amount ?? 0));
            }

            // Labels are rebuilt on every load because the bucket count changes: 12, 7, or 4 to 5.
            var xAxes = new[]
            {
                new Axis
                {
                    Labels = buckets.Select(b => b.Label).ToArray(),
                    SeparatorsPaint = null,
                    LabelsPaint = ChartColors.LabelPaint
                }
            };

            var series = new ISeries[]
            {
                new ColumnSeries<double>
                {
                    Name = LanguageLocalizer.Instance["Income"],
                    Values = income,
                    Fill = ChartColors.SeriesPaint("GreenBrush"),
                    MaxBarWidth = 18,
                    Rx = 0,
                    Ry = 0
                },
                new ColumnSeries<double>
                {
                    Name = LanguageLocalizer.Instance["Expenses"],
                    Values = expenses,
                    Fill = ChartColors.SeriesPaint("BrownBrush"),
                    MaxBarWidth = 18,
                    Rx = 0,
                    Ry = 0
                }
            };

            // False only when every bucket sums to zero or less.
            var hasData = income.Any(v => v > 0) || expenses.Any(v => v > 0);

            // These properties are bound by the view, so they are assigned on the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                ActivityChartXAxes = xAxes;
                ActivityChartSeries = series;
                HasData = hasData;
            });
        }
        catch (Exception e)
        {
            // Failures are only logged, so the chart keeps showing its previous data.
            AppLog.Error(e, "Failed to load activity chart");
        }
        finally
        {
            // Released in finally so a failed load cannot block every later reload.
            _chartLock.Release();
        }
    }

    /// <summary>Builds contiguous reporting buckets for the selected period.</summary>
    public static List<(DateTime Start, DateTime End, string Label)> BuildBuckets(int selectedIndex)
    {
        var culture = LanguageLocalizer.Instance.Culture;
        // Local time, so bucket boundaries fall on local midnights.
        var today = DateTime.Now.Date;

        switch (selectedIndex)
        {
            // 1 Year — monthly buckets across the current year
            case 0:
                return Enumerable.Range(0, 12)
                    .Select(m =>
                    {
                        // Calendar months of the current year (Jan to Dec), not a rolling twelve
                        // months, so later months sum to zero.
                        var start = new DateTime(today.Year, 1, 1).AddMonths(m);

                        return (start, start.AddMonths(1), culture.DateTimeFormat.GetAbbreviatedMonthName(start.Month));
                    })
                    .ToList();

            // 7 Days — one bucket per day
            case 2:
                return Enumerable.Range(0, 7)
                    .Select(d =>
                    {
                        // d = 0 gives today minus 6 and d = 6 gives today; its End is tomorrow's
                        // midnight, so all of today is included.
                        var start = today.AddDays(-6 + d);

                        return (start, start.AddDays(1), culture.DateTimeFormat.GetAbbreviatedDayName(start.DayOfWeek));
                    })
                    .ToList();

            // 30 Days (default) — real calendar weeks of the current month
            default:
                return BuildWeeksOfMonth(today);
        }
    }

    /// <summary>Builds the month's real calendar weeks (1-7, 8-14, ...) as buckets.</summary>
    private static List<(DateTime Start, DateTime End, string Label)> BuildWeeksOfMonth(DateTime today)
    {
        var monthStart = new DateTime(today.Year, today.Month, 1);
        var monthEnd = monthStart.AddMonths(1);
        var buckets = new List<(DateTime Start, DateTime End, string Label)>();

        var cursor = monthStart;
        var week = 1;

        while (cursor < monthEnd)
        {
            // Weeks start on the 1st, not on a weekday: a 31-day month gives 1-7, 8-14, 15-21,
            // 22-28, then a short 29-31 bucket clamped to monthEnd.
            var end = cursor.AddDays(7);

            if (end > monthEnd)
            {
                end = monthEnd;
            }

            // The label is the localized week abbreviation followed by the week number, counted
            // from 1.
            buckets.Add((cursor, end, $"{LanguageLocalizer.Instance["WeekAbbreviation"]}{week}"));

            cursor = end;
            week++;
        }

        return buckets;
    }
}
