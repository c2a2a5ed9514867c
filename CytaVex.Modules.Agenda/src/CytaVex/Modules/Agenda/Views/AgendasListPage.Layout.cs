using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using CytaVex.Modules.Agenda.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Agenda.Models;
using CytaVex.Modules.Agenda.ViewModels;
using SatialInterfaces.Controls.Calendar;

namespace CytaVex.Modules.Agenda.Views;

/// <summary>
/// The page's own tree: the toolbar (range, moves, view switch, filters, add) over the four views
/// the view model switches between, each drawn by the item builders of the other pieces.
/// </summary>
public partial class AgendasListPage
{
    private static void Populate(IServiceProvider provider, AgendasListPage page)
    {
        var sp = new PageServices(provider, page);
        page.Resources["AgendaTypeToBackgroundColorConverter"] = Builders.BuildTypeBackgroundConverter(sp);
        page.Resources["AgendaTypeToTopLayerBackgroundColorConverter"] = Builders.BuildTypeTopLayerBackgroundConverter(sp);

        var nameScope = new NameScope();
        var root = new DockPanel();
        var toolbar = page.BuildToolbar(sp);
        DockPanel.SetDock(toolbar, Dock.Top);
        root.Children.Add(toolbar);

        var views = new Panel();
        root.Children.Add(views);

        // Day: one line per hour, its appointments as rows.
        var day = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<DayHourRow>((_, _) => page.BuildHourRow(), true)
        };
        day.Bind(ItemsControl.ItemsSourceProperty, new Binding("DayRows"));
        views.Children.Add(Visible(new ScrollViewer { Content = day }, "IsDayView"));

        // Week: the calendar grid between the day's hours.
        var calendar = new CalendarControl { Name = "AgendaCalendarControl" };
        nameScope.Register("AgendaCalendarControl", calendar);
        calendar.Bind(CalendarControl.ItemsProperty, new Binding("Agendas"));
        calendar.Bind(CalendarControl.CurrentWeekProperty, new Binding("CurrentWeek"));
        calendar.Bind(CalendarControl.BeginOfTheDayProperty, new Binding("BeginOfDay"));
        calendar.Bind(CalendarControl.EndOfTheDayProperty, new Binding("EndOfDay"));
        calendar.Bind(CalendarControl.FirstDayOfWeekProperty, new Binding("FirstDayOfWeek"));
        calendar.ItemTemplate = new FuncDataTemplate<AgendaModel>((item, _) =>
        {
            // The card's brushes are made while it is built, from the appointment it draws.
            _building = item;
            return page.BuildAgendaItem(sp);
        }, true);
        views.Children.Add(Visible(calendar, "IsWeekView"));

        // Month: the weekday header over six weeks of day cells; a click opens that day.
        var month = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        var weekDays = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Builders.BuildWeekDaysPanel(sp)),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)Builders.BuildWeekDayHeader(sp))
        };
        weekDays.Bind(ItemsControl.ItemsSourceProperty, new Binding("WeekDayNames"));
        month.Children.Add(weekDays);
        var cells = new ListBox
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Builders.BuildMonthCellsPanel(sp)),
            ItemTemplate = new FuncDataTemplate<MonthDayCell>((_, _) => (Control)Builders.BuildMonthCell(sp), true),
            Background = Avalonia.Media.Brushes.Transparent
        };
        var cellStyle = new Avalonia.Styling.Style(x => x.OfType<ListBoxItem>());
        cellStyle.Setters.Add(new Avalonia.Styling.Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
        cellStyle.Setters.Add(new Avalonia.Styling.Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        cellStyle.Setters.Add(new Avalonia.Styling.Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));
        cells.Styles.Add(cellStyle);
        cells.Bind(ItemsControl.ItemsSourceProperty, new Binding("MonthCells"));
        cells.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedMonthCell") { Mode = BindingMode.TwoWay });
        Grid.SetRow(cells, 1);
        month.Children.Add(cells);
        views.Children.Add(Visible(month, "IsMonthView"));

        // List: every appointment of the range as a card.
        var list = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<AgendaModel>((_, _) => (Control)Builders.BuildListCard(sp), true)
        };
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding("Agendas"));
        views.Children.Add(Visible(new ScrollViewer { Content = list }, "IsListView"));

        page.Content = root;
        NameScope.SetNameScope(page, nameScope);
        nameScope.Complete();
    }

    // The card's brushes follow the appointment's type: the base palette at three strengths
    // (rest, pointer over, pressed) and the top-layer palette for the status badge.
    private static IBrush CreateAgendaCardBackgroundBrush() => TypeBrush(new AgendaTypeToBackgroundColorConverter(), 0.8);
    private static IBrush CreateAgendaCardOnPointerOverBackgroundBrush() => TypeBrush(new AgendaTypeToBackgroundColorConverter(), 0.925);
    private static IBrush CreateAgendaCardOnPressedOverBackgroundBrush() => TypeBrush(new AgendaTypeToBackgroundColorConverter(), 1);
    private static IBrush CreateAgendaCardTopLayerBackgroundBrush() => TypeBrush(new AgendaTypeToTopLayerBackgroundColorConverter(), 1);

    /// <summary>The appointment whose card is being built.</summary>
    [ThreadStatic] private static AgendaModel? _building;

    private static IBrush TypeBrush(Avalonia.Data.Converters.IValueConverter converter, double opacity) =>
        new SolidColorBrush((Color)converter.Convert(_building?.AgendaType, typeof(Color), null, System.Globalization.CultureInfo.CurrentCulture)!, opacity);

    private partial class Builders
    {
        /// <summary>One appointment inside a month cell: its start time and title.</summary>
        public static object BuildMonthCellEntry(IServiceProvider serviceProvider) =>
            ((AgendasListPage)((IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!).RootObject).BuildCompactEntry();
    }

    private static Control Visible(Control control, string path)
    {
        control.Bind(IsVisibleProperty, new Binding(path));
        return control;
    }

    /// <summary>An hour line: the hour, then each appointment of that hour as a summary row.</summary>
    private Control BuildHourRow()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("64,*"), MinHeight = 44 };
        var hour = new TextBlock();
        hour.Classes.Add("Meta");
        hour.Bind(TextBlock.TextProperty, new Binding("HourText"));
        grid.Children.Add(hour);

        var items = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<AgendaModel>((_, _) =>
            {
                var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"), ColumnSpacing = 8 };
                row.Children.Add(BuildCompactEntry());
                var summary = BuildEntrySummary();
                Grid.SetColumn(summary, 1);
                row.Children.Add(summary);
                var chip = BuildStatusChip();
                Grid.SetColumn(chip, 2);
                row.Children.Add(chip);
                var actions = BuildAgendaRowActions();
                Grid.SetColumn(actions, 3);
                row.Children.Add(actions);
                return row;
            }, true)
        };
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
        var line = new Border { BorderThickness = new Thickness(0, 1, 0, 0), Child = items };
        line.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("CardBorderBrush"));
        Grid.SetColumn(line, 1);
        grid.Children.Add(line);
        return grid;
    }

    private Control BuildToolbar(IServiceProvider sp)
    {
        var bar = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8), ItemSpacing = 6, LineSpacing = 6 };
        bar.Children.Add(CommandButton("Today", "TodayCommand", null));
        bar.Children.Add(CommandButton("Previous", "PreviousCommand", null));
        bar.Children.Add(CommandButton("Next", "NextCommand", null));
        var range = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0) };
        range.Classes.Add("Subtitle");
        range.Bind(TextBlock.TextProperty, new Binding("FromToRangeText"));
        bar.Children.Add(range);

        foreach (var mode in Enum.GetValues<AgendaViewMode>())
            bar.Children.Add(CommandButton("AgendaView" + mode, "SetViewCommand", mode.ToString(), sp));

        var hours = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        hours.Bind(IsVisibleProperty, new Binding("IsHourView"));
        foreach (var (path, max) in new[] { ("DayStartHour", 22), ("DayEndHour", 24) })
        {
            var hour = new NumericUpDown { Minimum = 0, Maximum = max, Increment = 1, FormatString = "0", Width = 120 };
            hour.Bind(NumericUpDown.ValueProperty, new Binding(path) { Mode = BindingMode.TwoWay });
            hours.Children.Add(hour);
        }
        bar.Children.Add(hours);

        var type = new ComboBox { MinWidth = 140, ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)Builders.BuildLocalizedItem(sp)) };
        type.Bind(ItemsControl.ItemsSourceProperty, new Binding("AgendaTypes"));
        type.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("TypeFilter") { Mode = BindingMode.TwoWay });
        Localized(type, ComboBox.PlaceholderTextProperty, "SelectAgendaType");
        bar.Children.Add(type);

        var agent = new ComboBox { MinWidth = 140, DisplayMemberBinding = new Binding("FullName") };
        agent.Bind(ItemsControl.ItemsSourceProperty, new Binding("Agents"));
        agent.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("AgentFilter") { Mode = BindingMode.TwoWay });
        Localized(agent, ComboBox.PlaceholderTextProperty, "Agent");
        bar.Children.Add(agent);

        var carrier = new CarrierPicker { MinWidth = 160 };
        carrier.Bind(CarrierPicker.SelectedCarrierProperty, new Binding("CarrierFilter") { Mode = BindingMode.TwoWay });
        bar.Children.Add(carrier);

        bar.Children.Add(CommandButton("ApplyFilters", "ApplyFiltersCommand", null));
        bar.Children.Add(CommandButton("ResetFilters", "ResetFiltersCommand", null));
        bar.Children.Add(CommandButton("Refresh", "RefreshCommand", null));
        var add = CommandButton("AddAgenda", "AddAgendaCommand", null);
        add.Classes.Add("Primary");
        add.Bind(IsVisibleProperty, new Binding
        {
            ConverterParameter = "Permissions.Agendas.Agendas.Create",
            Converter = new CytaVex.Apps.MVVM.Converters.PermissionConverter()
        });
        bar.Children.Add(add);
        return bar;
    }

    private static Button CommandButton(string textKey, string command, object? parameter, IServiceProvider? sp = null)
    {
        var button = new Button { CommandParameter = parameter };
        // The view switch draws its buttons with the page's flat button template.
        if (sp != null)
            button.Template = new FuncControlTemplate((_, scope) => (Control)Builders.BuildFlatButtonTemplate(new ScopeServices(sp, scope)));
        Localized(button, ContentProperty, textKey);
        button.Bind(Button.CommandProperty, new Binding(command));
        return button;
    }

    private static void Localized(AvaloniaObject target, AvaloniaProperty property, string key) =>
        SetLocalized(target, property, new LanguageLocalizeExtension(key).ProvideValue(null!));

    /// <summary>The XAML services the item builders ask for, with the page as the root object.</summary>
    private sealed class PageServices : IServiceProvider, IRootObjectProvider
    {
        private readonly IServiceProvider _inner;

        public PageServices(IServiceProvider inner, AgendasListPage page)
        {
            _inner = inner;
            RootObject = page;
        }

        public object RootObject { get; }
        public object IntermediateRootObject => RootObject;

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IRootObjectProvider) ? this : _inner.GetService(serviceType);
    }

    /// <summary>A control template's name scope on top of the page's services.</summary>
    private sealed class ScopeServices : IServiceProvider
    {
        private readonly IServiceProvider _inner;
        private readonly INameScope _scope;

        public ScopeServices(IServiceProvider inner, INameScope scope)
        {
            _inner = inner;
            _scope = scope;
        }

        public object? GetService(Type serviceType) =>
            serviceType == typeof(INameScope) ? _scope : _inner.GetService(serviceType);
    }
}
