/*
 * Builds one report row in code: a fixed-width label, a horizontal group of won, lost and open
 * counts, a progress bar and a right-aligned conversion text. Each binding is a bare path with no
 * source, so it resolves against whatever DataContext the returned row inherits. Spacing and
 * margins are read once, when the row is built; a missing key or a value of another type leaves
 * the control's default.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class CrmReportsPage : ReactiveUserControl<CrmReportsViewModel>
{

    private Control BuildConversionRow()
    {
        // The first column is fixed at 130 pixels so labels of any length start the counts at the
        // same x in every row. The star column gives the bar whatever width the auto columns
        // leave.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(130, GridUnitType.Pixel)),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        if (this.FindResource("GapDefaultBottom") is Thickness rowMargin)
            row.Margin = rowMargin;

        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Classes.Add("Body");
        row.Children.Add(label);

        var counts = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(counts, 1);
        if (this.FindResource("GapDefault") is double spacing)
            counts.Spacing = spacing;
        if (this.FindResource("GapComfortableRight") is Thickness countsMargin)
            counts.Margin = countsMargin;
        row.Children.Add(counts);

        var won = new TextBlock();
        won.Bind(TextBlock.TextProperty, new Binding("Won"));
        won.Classes.Add("Meta");
        // GetResourceObservable keeps following GreenBrush, so a later change to that resource
        // recolours the text, unlike the one-time FindResource reads.
        won.Bind(TextBlock.ForegroundProperty, won.GetResourceObservable("GreenBrush"));
        counts.Children.Add(won);

        var lost = new TextBlock();
        lost.Bind(TextBlock.TextProperty, new Binding("Lost"));
        lost.Classes.Add("Meta");
        lost.Bind(TextBlock.ForegroundProperty, lost.GetResourceObservable("RedBrush"));
        counts.Children.Add(lost);

        var open = new TextBlock();
        open.Bind(TextBlock.TextProperty, new Binding("Open"));
        open.Classes.Add("Meta");
        // Open gets no brush and keeps the inherited foreground.
        counts.Children.Add(open);

        // With the range fixed at 0 to 1, ConversionShare is read as a fraction, so 0.25 fills a
        // quarter of the bar.
        var share = new ProgressBar
        {
            Minimum = 0,
            Maximum = 1,
            Height = 10,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(share, 2);
        share.Bind(ProgressBar.ValueProperty, new Binding("ConversionShare"));
        share.Bind(ProgressBar.ForegroundProperty, new Binding("BrushKey")
        {
            Converter = this.FindResource("KeyToBrush") as IValueConverter
        });
        row.Children.Add(share);

        // MinWidth reserves 46 pixels even for short texts, so the bar's right end lines up across
        // rows whose texts fit that width.
        var conversion = new TextBlock
        {
            MinWidth = 46,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(conversion, 3);
        conversion.Bind(TextBlock.TextProperty, new Binding("ConversionText"));
        conversion.Classes.Add("Meta");
        if (this.FindResource("GapComfortableLeft") is Thickness conversionMargin)
            conversion.Margin = conversionMargin;
        row.Children.Add(conversion);

        return row;
    }
}
