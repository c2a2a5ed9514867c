/*
 * Builds, in code, one row of a pass-rate report: a label, a reached count, a bar showing the pass
 * share and the pass-rate text, each bound by property name to the row's data context. Margins
 * come from application resources looked up by key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using SkiaSharp;
using ObservablePointF = LiveChartsCore.Defaults.ObservablePoint;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class CrmReportsPage : ReactiveUserControl<CrmReportsViewModel>
{
    private static Control BuildPassRateRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,Auto,*,Auto")
        };
        ApplyMargin(row, "GapDefaultBottom");

        var label = new TextBlock();
        row.Children.Add(label);
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Classes.Add("Body");
        label.VerticalAlignment = VerticalAlignment.Center;

        var reached = new TextBlock();
        row.Children.Add(reached);
        Grid.SetColumn(reached, 1);
        reached.Bind(TextBlock.TextProperty, new Binding("Reached"));
        reached.Classes.Add("BodyStrong");
        reached.MinWidth = 40;
        reached.TextAlignment = TextAlignment.Right;
        reached.VerticalAlignment = VerticalAlignment.Center;
        ApplyMargin(reached, "GapComfortableRight");

        var passShare = new ProgressBar();
        row.Children.Add(passShare);
        Grid.SetColumn(passShare, 2);
        // With a range of 0 to 1, PassShare is read as a fraction, so 0.75 fills three quarters of
        // the bar.
        passShare.Minimum = 0;
        passShare.Maximum = 1;
        passShare.Bind(ProgressBar.ValueProperty, new Binding("PassShare"));
        passShare.Height = 10;
        passShare.VerticalAlignment = VerticalAlignment.Center;
        // A dynamic resource reference lets the bar's colour follow later changes to BlueBrush
        // rather than keeping the brush found at build time.
        passShare[!ProgressBar.ForegroundProperty] = new DynamicResourceExtension("BlueBrush");

        var passRate = new TextBlock();
        row.Children.Add(passRate);
        Grid.SetColumn(passRate, 3);
        passRate.Bind(TextBlock.TextProperty, new Binding("PassRateText"));
        passRate.Classes.Add("Meta");
        passRate.MinWidth = 46;
        passRate.TextAlignment = TextAlignment.Right;
        passRate.VerticalAlignment = VerticalAlignment.Center;
        ApplyMargin(passRate, "GapComfortableLeft");

        return row;
    }

    private static void ApplyMargin(Layoutable target, string resourceKey)
    {
        // With no current application, a missing key or a value that is not a Thickness, the
        // target keeps its existing margin and nothing is thrown.
        if (Application.Current?.TryFindResource(resourceKey, out var value) == true && value is Thickness margin)
        {
            target.Margin = margin;
        }
    }
}
