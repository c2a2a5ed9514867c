/*
 * Builds the dashboard page's whole visual tree in code. BuildLayout first registers value
 * converters and class-based styles, then fills a three-by-three root grid with four areas: the
 * key-figure cards with the apartments chart, the activity chart, three shortcut buttons, and the
 * upcoming-payments list with a calendar popup. Each data-driven element gets its values through
 * bindings by path string against the DataContext, and not by reading the view model directly.
 * CreateStatCard and CreateShortcut build the repeated pieces, and CreateIcon, Localize and
 * SolidBrush are shared helpers. A name scope collects the named calendar controls as they are
 * created and is attached and sealed only at the end.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.Avalonia;
using ReactiveUI;
using System;
using System.Linq;
using cytaVex.apps.ViewModels.Home;
using cytaVex.apps.MVVM.Extensions;
using Avalonia.Controls.Primitives;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace cytaVex.apps.Views.Home;

public partial class DashboardPage : ReactiveUserControl<DashboardViewModel>
{
    /// <summary>
    /// Builds and assigns the page content in one pass. Resources are added with Add, so the method
    /// expects to run once per instance.
    /// </summary>
    private void BuildLayout()
    {
        // Holds the calendar toggle button and the calendar so they can be looked up by name. It
        // is attached to this control and completed only after both registrations further down.
        var nameScope = new NameScope();

        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;

        // These keys must exist before the converter lookup below, which reads one of them back by
        // the same key.
        Resources.Add("NumberAbbreviationConverter", CreateNumberAbbreviationConverter());
        Resources.Add("DateTimeToStringConverter", CreateDateTimeToStringConverter());
        Resources.Add("CulturedNumberConverter", CreateCulturedNumberConverter());
        Resources.Add("CurrencyConverter", CreateCurrencyConverter());

        // The card look used by the overview, activity and payments areas and by each shortcut's
        // inner border. It has a 10-pixel corner radius, a one-pixel light border, a soft shadow,
        // and a background whose alpha byte 00 makes it fully transparent.
        Styles.Add(new Style(x => x.OfType<Border>().Class("Main"))
        {
            Setters =
            {
                new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 0 10 1 #F9F9F9")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
                new Setter(Border.BorderBrushProperty, SolidBrush("#EBEBEB")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BackgroundProperty, SolidBrush("#00FFFFFF")),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
            }
        });
        // Three text sizes used across the page: HighHeader at 20 for card figures, Header at 17
        // for section titles, and LittleHeader at 14 in grey for captions.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("HighHeader"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 20d),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Bold)
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("Header"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 17d),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Bold)
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("LittleHeader"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 14d),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Medium),
                new Setter(TextBlock.ForegroundProperty, SolidBrush("#5D5F60"))
            }
        });
        // Trend indicators swap their whole template by class. CreateStatCard sets IsGraphUp or
        // IsGraphDown on each card's trend control from a boolean binding.
        Styles.Add(new Style(x => x.OfType<ContentControl>().Class("IsGraphUp"))
        {
            Setters = { new Setter(TemplatedControl.TemplateProperty, CreateGraphUpTemplate()) }
        });
        Styles.Add(new Style(x => x.OfType<ContentControl>().Class("IsGraphDown"))
        {
            Setters = { new Setter(TemplatedControl.TemplateProperty, CreateGraphDownTemplate()) }
        });

        // Fetched once and handed to every stat card. The non-null cast fails at run time if the
        // key above is renamed without updating this lookup.
        var numberConverter = (IValueConverter)Resources["NumberAbbreviationConverter"]!;

        // Rows are a fixed 300-pixel top band, a 15-pixel gap and the remaining height. Columns
        // are the remaining width, a 15-pixel gap and a fixed 405-pixel side column. For example,
        // at 1200 pixels wide the left column gets 1200 - 15 - 405 = 780.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("300,15,*"),
            ColumnDefinitions = new ColumnDefinitions("*,15,405"),
            IsVisible = true
        };
        Content = root;

        // Key figures and apartments chart
        var overviewBorder = new Border { Classes = { "Main" } };
        Grid.SetRow(overviewBorder, 0);
        Grid.SetColumn(overviewBorder, 0);
        root.Children.Add(overviewBorder);

        // The Auto column sizes to the fixed-width stats block, and the apartments area takes
        // whatever width remains.
        var overviewGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        overviewBorder.Child = overviewGrid;

        // A two-by-two card layout. Cards sit in cells 0 and 2, and the Auto middle row and column
        // hold only the one-pixel dividers, so the cross between the cards is exactly one pixel
        // thick plus margins.
        var statsGrid = new Grid
        {
            Margin = new Thickness(2),
            RowDefinitions = new RowDefinitions("*,Auto,*"),
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
            Width = 375,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Grid.SetColumn(statsGrid, 0);
        overviewGrid.Children.Add(statsGrid);

        // Spans all three columns of the middle row, so the line runs under both card columns. The
        // horizontal margin keeps it off the edges.
        var horizontalDivider = new Border
        {
            Height = 1,
            Background = SolidBrush("#E5E7EB"),
            Margin = new Thickness(10, 0, 10, 0)
        };
        Grid.SetRow(horizontalDivider, 1);
        Grid.SetColumn(horizontalDivider, 0);
        Grid.SetColumnSpan(horizontalDivider, 3);
        statsGrid.Children.Add(horizontalDivider);

        // The vertical counterpart spans all three rows of the middle column. Its vertical margin
        // stops it 10 pixels short of the top and bottom.
        var verticalDivider = new Border
        {
            Width = 1,
            Background = SolidBrush("#E5E7EB"),
            Margin = new Thickness(0, 10, 0, 10)
        };
        Grid.SetColumn(verticalDivider, 1);
        Grid.SetRow(verticalDivider, 0);
        Grid.SetRowSpan(verticalDivider, 3);
        statsGrid.Children.Add(verticalDivider);

        // The first two numbers are the row and then the column. That places active deals
        // top-left, projects bottom-left, net revenue top-right and clients bottom-right. Each
        // card receives the paths for its amount, trend flag and rate.
        statsGrid.Children.Add(CreateStatCard(0, 0, "#FFFBEB", "SuitCaseIcon", "#F59E0B",
            "HomeStats.ActiveDealsAmount", "ActiveDeals", "HomeStats.IsActiveDealsIncreasing", "HomeStats.RateOfActiveDeals", numberConverter));
        statsGrid.Children.Add(CreateStatCard(2, 0, "#EFF6FF", "FolderOpenIcon", "#2563EB",
            "HomeStats.TotalProjectsAmount", "TotalProjects", "HomeStats.IsTotalProjectsIncreasing", "HomeStats.RateOfTotalProjects", numberConverter));
        statsGrid.Children.Add(CreateStatCard(0, 2, "#F0F9FF", "BarChartIcon", "#0284C7",
            "HomeStats.NetRevenueAmount", "NetRevenue", "HomeStats.IsNetRevenueIncreasing", "HomeStats.RateOfNetRevenue", numberConverter));
        statsGrid.Children.Add(CreateStatCard(2, 2, "#FDF2F8", "UserGroupIcon", "#DB2777",
            "HomeStats.TotalClientsAmount", "ClientsCount", "HomeStats.IsTotalClientsIncreasing", "HomeStats.RateOfTotalClients", numberConverter));

        var apartmentsGrid = new Grid
        {
            Margin = new Thickness(0, 20, 20, 20),
            RowDefinitions = new RowDefinitions("Auto,*,Auto")
        };
        Grid.SetColumn(apartmentsGrid, 1);
        overviewGrid.Children.Add(apartmentsGrid);

        var apartmentsHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(20, 0, 0, 0)
        };
        Grid.SetRow(apartmentsHeader, 0);
        apartmentsGrid.Children.Add(apartmentsHeader);

        // The local FontSize of 15 takes precedence over the Header style's 17, so this title is
        // smaller than the other section headers.
        var apartmentsTitle = new TextBlock
        {
            Classes = { "Header" },
            FontSize = 15,
            HorizontalAlignment = HorizontalAlignment.Left,
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        Localize(apartmentsTitle, TextBlock.TextProperty, "ApartmentsInAllProjects");
        Grid.SetColumn(apartmentsTitle, 0);
        apartmentsHeader.Children.Add(apartmentsTitle);

        var apartmentsPeriod = new ComboBox
        {
            BorderBrush = SolidBrush("#E5E7EB"),
            CornerRadius = new CornerRadius(10),
            Width = 130,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(apartmentsPeriod, 1);
        // The selected index is kept in step with the view model. Only one item is added, so index
        // 0 is the only selection this list can show.
        apartmentsPeriod.Bind(SelectingItemsControl.SelectedIndexProperty,
            new Binding("HomeStats.ApartmentsStats.ApartmentsChartSelectedIndex"));
        apartmentsPeriod.Items.Add(CreateLocalizedItem("ThisYear"));
        apartmentsHeader.Children.Add(apartmentsPeriod);

        // Chart tooltips are switched off for this chart.
        var apartmentsChart = new CartesianChart
        {
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            TooltipPosition = TooltipPosition.Hidden
        };
        Grid.SetRow(apartmentsChart, 1);
        // Series and both axes all come from the view model's apartments statistics, so the chart
        // redraws whenever those properties change.
        apartmentsChart.Bind(CartesianChart.SeriesProperty, new Binding("HomeStats.ApartmentsStats.ApartmentsChartSeries"));
        apartmentsChart.Bind(CartesianChart.YAxesProperty, new Binding("HomeStats.ApartmentsStats.ApartmentsChartYAxes"));
        apartmentsChart.Bind(CartesianChart.XAxesProperty, new Binding("HomeStats.ApartmentsStats.ApartmentsChartXAxes"));
        apartmentsGrid.Children.Add(apartmentsChart);

        // The panel and item template come from helper methods, and the items come from the
        // apartments collection bound below.
        var apartmentsList = new ItemsControl
        {
            Margin = new Thickness(20, 13, 0, 0),
            ItemsPanel = CreateApartmentsItemsPanel(),
            ItemTemplate = CreateApartmentItemTemplate()
        };
        // Sits in the Auto bottom row under the chart, so the legend-like list keeps its natural
        // height and the chart takes the rest.
        Grid.SetRow(apartmentsList, 2);
        apartmentsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("HomeStats.ApartmentsStats.Apartments"));
        apartmentsGrid.Children.Add(apartmentsList);

        // Activity chart
        var activityBorder = new Border { Classes = { "Main" } };
        Grid.SetRow(activityBorder, 2);
        Grid.SetColumn(activityBorder, 0);
        root.Children.Add(activityBorder);

        var activityGrid = new Grid
        {
            Margin = new Thickness(20),
            RowDefinitions = new RowDefinitions("Auto,*")
        };
        activityBorder.Child = activityGrid;

        var activityHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 5)
        };
        Grid.SetRow(activityHeader, 0);
        activityGrid.Children.Add(activityHeader);

        var activityTitle = new TextBlock
        {
            Classes = { "Header" },
            HorizontalAlignment = HorizontalAlignment.Left,
            TextAlignment = TextAlignment.Left
        };
        Localize(activityTitle, TextBlock.TextProperty, "Activity");
        Grid.SetColumn(activityTitle, 0);
        activityHeader.Children.Add(activityTitle);

        var activityPeriod = new ComboBox
        {
            BorderBrush = SolidBrush("#E5E7EB"),
            CornerRadius = new CornerRadius(10),
            Width = 125
        };
        Grid.SetColumn(activityPeriod, 1);
        activityPeriod.Bind(SelectingItemsControl.SelectedIndexProperty,
            new Binding("HomeStats.ActivityStats.ActivityChartSelectedIndex"));
        // Item order defines the index bound to ActivityChartSelectedIndex: 0 is yearly, 1 monthly
        // and 2 weekly. Reordering these lines changes what each stored index means.
        activityPeriod.Items.Add(CreateLocalizedItem("Yearly"));
        activityPeriod.Items.Add(CreateLocalizedItem("Monthly"));
        activityPeriod.Items.Add(CreateLocalizedItem("Weekly"));
        activityHeader.Children.Add(activityPeriod);

        // The minimum height keeps the chart at least 350 pixels tall even when the star row would
        // give it less.
        var activityChart = new CartesianChart
        {
            MinHeight = 350,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        Grid.SetRow(activityChart, 1);
        activityChart.Bind(CartesianChart.SeriesProperty, new Binding("HomeStats.ActivityStats.ActivityChartSeries"));
        activityChart.Bind(CartesianChart.XAxesProperty, new Binding("HomeStats.ActivityStats.ActivityChartXAxes"));
        activityGrid.Children.Add(activityChart);

        // Spacers
        var rowSpacer = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = SolidBrush("#00FFFFFF")
        };
        Grid.SetRow(rowSpacer, 1);
        Grid.SetColumn(rowSpacer, 0);
        Grid.SetColumnSpan(rowSpacer, 3);
        root.Children.Add(rowSpacer);

        var columnSpacer = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = SolidBrush("#00FFFFFF")
        };
        Grid.SetColumn(columnSpacer, 1);
        Grid.SetRow(columnSpacer, 0);
        Grid.SetRowSpan(columnSpacer, 3);
        root.Children.Add(columnSpacer);

        // Shortcuts
        var shortcutsBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetRow(shortcutsBorder, 0);
        Grid.SetColumn(shortcutsBorder, 2);
        root.Children.Add(shortcutsBorder);

        // Three equal rows, one per shortcut. The bottom margins passed below create the gaps
        // between them.
        var shortcutsGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("*,*,*"),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        shortcutsBorder.Child = shortcutsGrid;

        // Zero padding lets the button's inner Main border reach the button's edges.
        shortcutsGrid.Styles.Add(new Style(x => x.OfType<Button>())
        {
            Setters = { new Setter(TemplatedControl.PaddingProperty, new Thickness(0)) }
        });
        // On hover and on press, the template's content presenter is scaled down very slightly, to
        // 0.9990 and 0.9955, giving a subtle shrink. The selectors use the :pointerover and
        // :pressed pseudo-classes.
        shortcutsGrid.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(0.9990)")) }
        });
        shortcutsGrid.Styles.Add(new Style(x => x.OfType<Button>().Class(":pressed").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(0.9955)")) }
        });

        // Each icon background is its icon colour with alpha 14 hex, about 8 percent opacity. The
        // first two shortcuts get a 15-pixel bottom margin and the last gets none, so gaps appear
        // only between buttons.
        shortcutsGrid.Children.Add(CreateShortcut(0, "OpenProjectCommand", "#142FBE6E", "ProjectListIcon", "#2FBE6E",
            "AddNewProjectTopTitle", "AddNewProjectTitle", new Thickness(0, 0, 0, 15)));
        shortcutsGrid.Children.Add(CreateShortcut(1, "OpenClientCommand", "#14F06F40", "UserGroupFillIcon", "#F06F40",
            "AddNewClientTopTitle", "AddNewClientTitle", new Thickness(0, 0, 0, 15)));
        shortcutsGrid.Children.Add(CreateShortcut(2, "OpenCashierCommand", "#141794E0", "CashierIcon", "#1794E0",
            "AddNewCashierTopTitle", "AddNewCashierTitle", new Thickness(0)));

        // Upcoming payments
        var paymentsBorder = new Border { Classes = { "Main" } };
        Grid.SetRow(paymentsBorder, 2);
        Grid.SetColumn(paymentsBorder, 2);
        root.Children.Add(paymentsBorder);

        var paymentsGrid = new Grid
        {
            Margin = new Thickness(5),
            RowDefinitions = new RowDefinitions("Auto,Auto,*")
        };
        paymentsBorder.Child = paymentsGrid;

        var paymentsHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(8)
        };
        Grid.SetRow(paymentsHeader, 0);
        paymentsGrid.Children.Add(paymentsHeader);

        var paymentsTitle = new TextBlock
        {
            Classes = { "Header" },
            VerticalAlignment = VerticalAlignment.Center
        };
        Localize(paymentsTitle, TextBlock.TextProperty, "UpcomingPayments");
        Grid.SetColumn(paymentsTitle, 0);
        paymentsHeader.Children.Add(paymentsTitle);

        // The fixed 185-by-33 grid holds both the visible date box and the popup, so the popup is
        // laid out in the same cell as the box it drops from.
        var datePickerGrid = new Grid { Width = 185, Height = 33 };
        Grid.SetColumn(datePickerGrid, 1);
        paymentsHeader.Children.Add(datePickerGrid);

        var dateBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            BorderThickness = new Thickness(1),
            BorderBrush = SolidBrush("#E5E7EB"),
            CornerRadius = new CornerRadius(10)
        };
        datePickerGrid.Children.Add(dateBorder);

        var dateGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(8, 0, 3, 0)
        };
        dateBorder.Child = dateGrid;

        var dateText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = 15,
            FontWeight = FontWeight.Medium
        };
        Grid.SetColumn(dateText, 0);
        // Shows the view model's placeholder text, not the calendar's selected date directly.
        dateText.Bind(TextBlock.TextProperty, new Binding("UpcomingPaymentPlaceHolder"));
        dateGrid.Children.Add(dateText);

        // Named and registered in the page's name scope, which makes it findable by name once the
        // scope is attached.
        var calendarButton = new ToggleButton
        {
            Name = "UpcomingPaymentCalendarButton",
            IsChecked = false,
            Background = SolidBrush("#00FFFFFF"),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0),
            Content = new Viewbox
            {
                Width = 18,
                Child = CreateIcon("CalenderIcon", "#000000")
            }
        };
        Grid.SetColumn(calendarButton, 1);
        nameScope.Register("UpcomingPaymentCalendarButton", calendarButton);
        dateGrid.Children.Add(calendarButton);

        // The popup opens under the button, aligned to its left edge, and a click outside closes
        // it.
        var calendarPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = calendarButton
        };
        // Two-way binding to the button's IsChecked means toggling the button opens or closes the
        // popup. When a click outside closes the popup, the button is unchecked again.
        calendarPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = calendarButton,
            Mode = BindingMode.TwoWay
        });
        datePickerGrid.Children.Add(calendarPopup);

        // Only one date can be selected, and today's date is highlighted.
        var calendar = new Calendar
        {
            Name = "UpcomingPaymentCalendar",
            IsTodayHighlighted = true,
            SelectionMode = CalendarSelectionMode.SingleDate,
            Background = SolidBrush("#FFFFFF")
        };
        nameScope.Register("UpcomingPaymentCalendar", calendar);
        // Two-way, so a picked date flows to UpcomingPaymentDate and a date set by the view model
        // shows as selected.
        calendar.Bind(Calendar.SelectedDateProperty, new Binding("UpcomingPaymentDate") { Mode = BindingMode.TwoWay });
        calendarPopup.Child = calendar;

        var paymentsDivider = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 1,
            Background = SolidBrush("#E5E7EB"),
            Margin = new Thickness(3, 6, 3, 10)
        };
        Grid.SetRow(paymentsDivider, 1);
        paymentsGrid.Children.Add(paymentsDivider);

        // Lets a long payments list scroll inside the star row instead of stretching the card.
        var paymentsScroll = new ScrollViewer
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(7, 5, 0, 7)
        };
        Grid.SetRow(paymentsScroll, 2);
        paymentsGrid.Children.Add(paymentsScroll);

        var paymentsList = new ItemsControl
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            ItemsPanel = CreateUpcomingPaymentsItemsPanel(),
            ItemTemplate = CreateUpcomingPaymentItemTemplate()
        };
        // Shows the filtered collection, so what appears here depends on the view model's
        // filtering.
        paymentsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredUpcomingPayments"));
        paymentsScroll.Content = paymentsList;

        // Attaches the collected names to this control and then seals the scope. Any further
        // Register calls have to happen before Complete.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Builds one key-figure card placed at the given cell of the stats grid. The icon is on top,
    /// and below it the amount, the localized caption and a trend badge with its rate.
    /// </summary>
    private Grid CreateStatCard(int row, int column, string iconBackground, string iconKey, string iconFill,
        string amountPath, string titleKey, string trendPath, string ratePath, IValueConverter numberConverter)
    {
        // Two equal rows split the card height between the icon and the figures. The 18-pixel
        // margin keeps the cards clear of the dividers.
        var card = new Grid
        {
            RowDefinitions = new RowDefinitions("*,*"),
            Margin = new Thickness(18)
        };
        Grid.SetRow(card, row);
        Grid.SetColumn(card, column);

        var iconBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Height = 42,
            Width = 42,
            CornerRadius = new CornerRadius(8),
            Background = SolidBrush(iconBackground),
            Margin = new Thickness(0, 0, 0, 7),
            Child = new Viewbox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 20,
                Height = 20,
                Child = CreateIcon(iconKey, iconFill)
            }
        };
        Grid.SetRow(iconBorder, 0);
        card.Children.Add(iconBorder);

        var details = new Grid
        {
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        Grid.SetRow(details, 1);
        card.Children.Add(details);

        var amount = new TextBlock { Classes = { "HighHeader" } };
        // The raw amount is formatted through the shared converter passed in by the caller.
        amount.Bind(TextBlock.TextProperty, new Binding(amountPath) { Converter = numberConverter });

        var title = new TextBlock { Classes = { "LittleHeader" } };
        Localize(title, TextBlock.TextProperty, titleKey);

        var texts = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Children = { amount, title }
        };
        // The text block spans both columns while the trend badge sits in column 1 only. The badge
        // therefore overlays the right end of the text area instead of reserving width from it.
        Grid.SetColumn(texts, 0);
        Grid.SetColumnSpan(texts, 2);
        details.Children.Add(texts);

        var trend = new ContentControl { VerticalAlignment = VerticalAlignment.Top };
        Grid.SetColumn(trend, 1);
        // The plain path sets IsGraphUp and the "!"-negated path sets IsGraphDown. For a boolean
        // flag, exactly one class is active: when IsNetRevenueIncreasing is false, the negated
        // binding is true and the down template applies.
        trend.BindClass("IsGraphUp", new Binding(trendPath), null);
        trend.BindClass("IsGraphDown", new Binding("!" + trendPath), null);

        var rate = new TextBlock();
        // Appends a percent sign to the bound rate. For example, a rate of 12.5 displays as
        // "12.5%".
        rate.Bind(TextBlock.TextProperty, new Binding(ratePath) { StringFormat = "{0}%" });
        trend.Content = rate;
        details.Children.Add(trend);

        return card;
    }

    /// <summary>
    /// Builds one full-height shortcut button in the given row, with its command bound by path. Its
    /// visible card is a Main-styled border holding the icon and two localized text lines.
    /// </summary>
    private Button CreateShortcut(int row, string commandPath, string iconBackground, string iconKey, string iconFill,
        string titleKey, string subtitleKey, Thickness margin)
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = SolidBrush("#00FFFFFF"),
            Margin = margin
        };
        Grid.SetRow(button, row);
        // Bound by path, so the command's availability and action come entirely from the view
        // model property with that name.
        button.Bind(Button.CommandProperty, new Binding(commandPath));

        var content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(14),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The card look comes from the Main class style, which is why the button itself only gets
        // a transparent background.
        button.Content = new Border
        {
            Classes = { "Main" },
            Child = content
        };

        // The icon's 18-pixel margin inside a 21-pixel viewbox gives a tile about 57 pixels
        // square, coloured by the translucent background passed in.
        var iconBorder = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            CornerRadius = new CornerRadius(10),
            Background = SolidBrush(iconBackground),
            Child = new Viewbox
            {
                Height = 21,
                Width = 21,
                Margin = new Thickness(18),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = CreateIcon(iconKey, iconFill)
            }
        };
        Grid.SetColumn(iconBorder, 0);
        content.Children.Add(iconBorder);

        // The title uses Header and the subtitle LittleHeader, stacked with 3 pixels between them
        // to the right of the icon.
        var title = new TextBlock { Classes = { "Header" } };
        Localize(title, TextBlock.TextProperty, titleKey);

        var subtitle = new TextBlock { Classes = { "LittleHeader" } };
        Localize(subtitle, TextBlock.TextProperty, subtitleKey);

        var texts = new StackPanel
        {
            Margin = new Thickness(22, 0, 0, 0),
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { title, subtitle }
        };
        Grid.SetColumn(texts, 1);
        content.Children.Add(texts);

        return button;
    }

    /// <summary>
    /// Looks up a geometry resource by key and fills it with the given colour. If the key does not
    /// resolve to a Geometry, the cast yields null and the path draws nothing. Uniform stretch lets
    /// the surrounding Viewbox size the icon.
    /// </summary>
    private Path CreateIcon(string iconKey, string fill) => new Path
    {
        Data = this.FindResource(iconKey) as Geometry,
        Fill = SolidBrush(fill),
        Stretch = Stretch.Uniform
    };

    /// <summary>
    /// Creates a combo box entry whose content is the localized text for the key, updated the same
    /// way as the page's other localized texts.
    /// </summary>
    private static ComboBoxItem CreateLocalizedItem(string key)
    {
        var item = new ComboBoxItem();
        Localize(item, ContentControl.ContentProperty, key);
        return item;
    }

    /// <summary>
    /// Evaluates the localization markup extension in code. If it returns a binding, the property
    /// is bound so the text can follow later changes. Any other value is set once as a fixed value.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The extension is invoked outside markup, with no service provider given.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Parses #RRGGBB or #AARRGGBB strings into an immutable brush. For example, #00FFFFFF gives
    /// fully transparent white, which the styles above use as their background.
    /// </summary>
    private static IBrush SolidBrush(string color) => new ImmutableSolidColorBrush(Color.Parse(color));
}
