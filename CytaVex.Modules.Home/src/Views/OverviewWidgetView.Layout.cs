/*
 * Builds the home overview widget entirely in code: a row of four figure cards above three columns
 * holding the activity chart, the apartments chart with its legend, and a dated list of upcoming
 * payments. Every value comes through bindings on the data context, so the tree holds no data
 * itself. Figure, Chart and Card are small factories the build calls, and Card gives every block
 * the same bordered frame with theme brushes. Figures given a command path become clickable
 * buttons, while the last figure stays a plain card.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Home.Models;
using LiveChartsCore.SkiaSharpView.Avalonia;

namespace CytaVex.Modules.Home.Views;

/// <summary>
/// The overview widget's tree: four key figures (the first three jump to their lists), the
/// activity and apartment charts, and the payments due on the day picked in the calendar.
/// </summary>
public partial class OverviewWidgetView
{
    /// <summary>
    /// Assigned while the tree is built, so it is only usable after InitializeComponent has run.
    /// Its selected date is bound two-way to UpcomingPaymentDate.
    /// </summary>
    private CalendarDatePicker UpcomingPaymentCalendar;

    /// <summary>
    /// Replaces Content with a freshly built tree each time it runs.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,*"), RowSpacing = 16 };

        var figures = new UniformGrid { Columns = 4 };
        figures.Children.Add(Figure("TotalProjects", "HomeStats.TotalProjectsAmount", "HomeStats.RateOfTotalProjects", "OpenProjectCommand"));
        figures.Children.Add(Figure("TotalClients", "HomeStats.TotalClientsAmount", "HomeStats.RateOfTotalClients", "OpenClientCommand"));
        figures.Children.Add(Figure("NetRevenue", "HomeStats.NetRevenueAmount", "HomeStats.RateOfNetRevenue", "OpenCashierCommand"));
        figures.Children.Add(Figure("ActiveDeals", "HomeStats.ActiveDealsAmount", "HomeStats.RateOfActiveDeals", null));
        root.Children.Add(figures);

        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,2*,*"), ColumnSpacing = 16 };
        Grid.SetRow(body, 1);
        root.Children.Add(body);

        body.Children.Add(Card("Activity", Chart("HomeStats.ActivityStats.ActivityChartSeries",
            "HomeStats.ActivityStats.ActivityChartXAxes", "HomeStats.ActivityStats.ActivityChartYAxes")));

        var apartments = new DockPanel();
        var legend = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel { ItemSpacing = 12 }),
            ItemTemplate = new FuncDataTemplate<ApartmentChartModel>((_, _) => BuildLegendItem(), true)
        };
        legend.Bind(ItemsControl.ItemsSourceProperty, new Binding("HomeStats.ApartmentsStats.Apartments"));
        DockPanel.SetDock(legend, Dock.Bottom);
        apartments.Children.Add(legend);
        apartments.Children.Add(Chart("HomeStats.ApartmentsStats.ApartmentsChartSeries",
            "HomeStats.ApartmentsStats.ApartmentsChartXAxes", "HomeStats.ApartmentsStats.ApartmentsChartYAxes"));
        var apartmentsCard = Card("Apartments", apartments);
        Grid.SetColumn(apartmentsCard, 1);
        body.Children.Add(apartmentsCard);

        var payments = new DockPanel();
        var header = new StackPanel { Spacing = 4 };
        UpcomingPaymentCalendar = new CytaVex.Apps.MVVM.Controls.MinimalDatePicker { Name = "UpcomingPaymentCalendar", HorizontalAlignment = HorizontalAlignment.Stretch };
        UpcomingPaymentCalendar.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("UpcomingPaymentDate") { Mode = BindingMode.TwoWay });
        header.Children.Add(UpcomingPaymentCalendar);
        var day = new TextBlock();
        day.Classes.Add("Meta");
        day.Bind(TextBlock.TextProperty, new Binding("UpcomingPaymentPlaceHolder") { Converter = new CytaVex.Apps.MVVM.Converters.LocalizeConverter() });
        header.Children.Add(day);
        DockPanel.SetDock(header, Dock.Top);
        payments.Children.Add(header);
        var list = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)BuildItemsPanel()),
            ItemTemplate = new FuncDataTemplate<UpcomingPayment>((_, _) => BuildPaymentRow(), true)
        };
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredUpcomingPayments"));
        payments.Children.Add(new ScrollViewer { Content = list });
        var paymentsCard = Card("UpcomingPayments", payments);
        Grid.SetColumn(paymentsCard, 2);
        body.Children.Add(paymentsCard);

        Content = root;
    }

    /// <summary>
    /// Stacks a title, the amount and the rate. The amount uses N0, so 1500.4 reads 1,500 in an
    /// English culture, and the rate uses 0.#, so 12.34 reads 12.3 %. With a null command the stack
    /// goes straight into a card; otherwise it is wrapped in a stretched, left-aligned button bound
    /// to that command path.
    /// </summary>
    private Control Figure(string titleKey, string amountPath, string ratePath, string? command)
    {
        var panel = new StackPanel { Spacing = 4 };
        var title = new TextBlock();
        title.Classes.Add("Meta");
        // If the localize extension yields no binding, the raw key itself is shown as the title.
        title.Bind(TextBlock.TextProperty, new LanguageLocalizeExtension(titleKey).ProvideValue(null!) as IBinding ?? new Binding { Source = titleKey });
        panel.Children.Add(title);
        var amount = new TextBlock();
        amount.Classes.Add("SectionTitle");
        amount.Bind(TextBlock.TextProperty, new Binding(amountPath) { StringFormat = "{0:N0}" });
        panel.Children.Add(amount);
        var rate = new TextBlock();
        rate.Classes.Add("Micro");
        rate.Bind(TextBlock.TextProperty, new Binding(ratePath) { StringFormat = "{0:0.#} %" });
        panel.Children.Add(rate);
        if (command == null) return Card(null, panel);

        var button = new Button { Content = panel, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left };
        button.Bind(Button.CommandProperty, new Binding(command));
        return Card(null, button);
    }

    /// <summary>
    /// The series and both axes are bound from the three paths given, so one factory serves both
    /// charts.
    /// </summary>
    private Control Chart(string series, string xAxes, string yAxes)
    {
        var chart = new CartesianChart { MinHeight = 240 };
        chart.Bind(CartesianChart.SeriesProperty, new Binding(series));
        chart.Bind(CartesianChart.XAxesProperty, new Binding(xAxes));
        chart.Bind(CartesianChart.YAxesProperty, new Binding(yAxes));
        return chart;
    }

    /// <summary>
    /// A null key gives the content alone in the frame; otherwise a localized title is docked above
    /// it. The brushes are dynamic resources, so the card follows a theme change.
    /// </summary>
    private Control Card(string? titleKey, Control content)
    {
        var card = new Border { Padding = new Thickness(12), Margin = new Thickness(4), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1) };
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AppCardBrush"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("CardBorderBrush"));
        if (titleKey == null)
        {
            card.Child = content;
            return card;
        }
        var dock = new DockPanel();
        var title = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        title.Classes.Add("SectionTitle");
        // Same fallback as the figures: the raw key is shown when no localized binding is
        // produced.
        title.Bind(TextBlock.TextProperty, new LanguageLocalizeExtension(titleKey).ProvideValue(null!) as IBinding ?? new Binding { Source = titleKey });
        DockPanel.SetDock(title, Dock.Top);
        dock.Children.Add(title);
        dock.Children.Add(content);
        card.Child = dock;
        return card;
    }
}
