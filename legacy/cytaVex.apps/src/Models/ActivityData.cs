/*
 * Supplies the series and x-axis for an activity column chart as reactive properties a view can
 * bind to. The constructor builds a shared gradient fill and label lists, sets the selected index,
 * runs AdjustActivityChart and subscribes so that each later change of ActivityChartSelectedIndex
 * runs it again. The yearly, monthly and weekly builders each generate random values and replace
 * both arrays wholesale, and each new column series gets its own clone of the gradient.
 */
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI.Fody.Helpers;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ReactiveUI;

namespace cytaVex.apps.Models
{
    public class ActivityData : ReactiveObject
    {
        /// <summary>
        /// Template paint that is cloned into each series: a vertical gradient from top (y 0) to
        /// bottom (y 1) of one base colour, solid up to 6%, alpha 50 at half height and fully
        /// transparent at the bottom.
        /// </summary>
        readonly LinearGradientPaint _blueGradientFill;

        /// <summary>
        /// Seven labels starting with Sunday, one for each of the seven weekly values.
        /// </summary>
        readonly List<string> _days;
        /// <summary>
        /// Twelve labels, used directly for the yearly axis and looked up by month minus one for
        /// the monthly labels.
        /// </summary>
        readonly List<string> _months;

        /// <summary>
        /// Always replaced as whole arrays, because only assigning the property raises a change
        /// notification; changing elements in place would not.
        /// </summary>
        [Reactive] public ISeries[] ActivityChartSeries { get; set; }
        [Reactive] public Axis[] ActivityChartXAxes { get; set; }
        [Reactive] public int ActivityChartSelectedIndex { get; set; }

        public ActivityData()
        {
            _blueGradientFill = new LinearGradientPaint(new[] { SKColor.Parse("#1794E0"), SKColor.Parse("#1794E0"), SKColor.Parse("#1794E0").WithAlpha(50), SKColor.Parse("#1794E0").WithAlpha(0) }, new(0.5f, 0), new(0.5f, 1), new[] { 0.0f, 0.06f, 0.5f, 1 }, SKShaderTileMode.Repeat);

            _days = new List<string> { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            _months = new List<string> { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

           // WhenAnyValue emits the current value when subscribed, so AdjustActivityChart runs
           // once here and once more from the subscription below.
           ActivityChartSelectedIndex = 1;

            AdjustActivityChart();

            this.WhenAnyValue(x => x.ActivityChartSelectedIndex)
                .WhereNotNull()
                .Subscribe(_ => AdjustActivityChart());
        }

        void AdjustActivityChart()
        {
        }

        void AdjustActivityChartToYearly()
        {
            // Next has an exclusive upper bound, so each of the 12 values falls in 10000 to 49999.
            var random = new Random();
            var data = new List<double>();

            for (int i = 0; i < 12; i++)
            {
                data.Add(random.Next(10000, 50000));
            }
            ActivityChartSeries = new ISeries[]
            {
                new ColumnSeries<double>
                {
                    Values = data,
                    Stroke = null,
                    Fill = (Paint)_blueGradientFill.CloneTask(),
                    Rx = 0,
                    Ry = 0,
                    MaxBarWidth = double.MaxValue,
                    Padding = 1
                }
            };
            // One label for each of the 12 columns, with ticks centred under them.
            ActivityChartXAxes = new Axis[]
            {
                new Axis
                {
                    Labels = _months.ToArray(),
                    LabelsRotation = 0,
                    SeparatorsAtCenter = false,
                    TicksAtCenter = true,
                }
            };

        }

        void AdjustActivityChartToMonthly()
        {
            // Uses local time; for example, a leap-year February gives 29 labels and 29 values.
            var thisMonth = DateTime.Now.Month;
            var daysInMonth = DateTime.DaysInMonth(DateTime.Now.Year, thisMonth);
            var xAxis = new List<string>();

            for (int i = 1; i <= daysInMonth; i++)
            {
                // Pads single digits so that day 5 in March becomes "Mar 05".
                var day = i < 10 ? $"0{i}" : i.ToString();
                xAxis.Add(_months[thisMonth - 1] + " " + day);
            }

            var random = new Random();
            var data = new List<double>();

            // Produces exactly daysInMonth values, so the columns line up one to one with the
            // labels.
            for (int i = 0; i < daysInMonth; i++)
            {
                data.Add(random.Next(1000, 5000));
            }

            ActivityChartSeries = new ISeries[]
            {
                new ColumnSeries<double>
                {
                    Values = data,
                    Stroke = null,
                    Fill = (Paint)_blueGradientFill.CloneTask(), // make it unique
                    Rx = 0,
                    Ry = 0,
                    MaxBarWidth = double.MaxValue,
                    Padding = 1
                }
            };
            ActivityChartXAxes = new Axis[]
            {
                new Axis
                {
                    Labels = xAxis.ToArray(),
                    LabelsRotation = 0,
                    SeparatorsAtCenter = false,
                    TicksAtCenter = true,
                }
            };
        }

        void AdjustActivityChartToWeekly()
        {
            var random = new Random();
            var data = new List<double>();

            for (int i = 0; i < 7; i++)
            {
                // Seven values from 100 to 499, one per entry in _days.
                data.Add(random.Next(100, 500));
            }
            ActivityChartSeries = new ISeries[]
             {
                new ColumnSeries<double>
                {
                    Values = data,
                    Stroke = null,
                    Fill = (Paint)_blueGradientFill.CloneTask(),
                    Rx = 0,
                    Ry = 0,
                    MaxBarWidth = double.MaxValue,
                    Padding = 1
                }
             };
            ActivityChartXAxes = new Axis[]
            {
                new Axis
                {
                    Labels = _days.ToArray(),
                    LabelsRotation = 0,
                    SeparatorsAtCenter = false,
                    TicksAtCenter = true
                }
            };
        }
    }
}
