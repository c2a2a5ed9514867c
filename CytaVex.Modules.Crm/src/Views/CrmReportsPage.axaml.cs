/*
 * Builds the CRM reports page in code: a ListPageShell with a localized title, a period picker as
 * its subtitle, an export/refresh toolbar, and a scrolling stack of report cards. Every Binding
 * here is a plain path with no explicit source, so it resolves against the page's DataContext.
 * Inside item templates, the same kind of path resolves against each row item instead. Resource
 * and localization helpers at the bottom are shared by every builder, so spacing, colours and text
 * all come from resource keys rather than literals.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CartesianChart = LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart;
using LegendPosition = LiveChartsCore.Measure.LegendPosition;
using PieChart = LiveChartsCore.SkiaSharpView.Avalonia.PieChart;

namespace CytaVex.Apps.Module.Crm.Views;

public partial class CrmReportsPage : ReactiveUserControl<CrmReportsViewModel>
{
    public CrmReportsPage()
    {
        // The whole visual tree is assembled here, so the page has content as soon as it is
        // constructed; the bindings start producing values once a DataContext arrives.
        InitializeLayout();
    }

    private void InitializeLayout()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;

        var shell = new ListPageShell();
        // The title goes through SetLocalized like every other text, so it accepts either a
        // binding or a fixed string from the extension.
        SetLocalized(shell, ListPageShell.TitleProperty, "CrmReports");
        shell.Subtitle = BuildSubtitle();
        shell.Toolbar = BuildToolbar();
        shell.PageContent = BuildPageContent();
        Content = shell;
    }

    private static StackPanel BuildSubtitle()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        BindResource(panel, StackPanel.SpacingProperty, "GapDefault");

        var label = new TextBlock();
        SetLocalized(label, TextBlock.TextProperty, "ActivityPeriodDays");
        label.VerticalAlignment = VerticalAlignment.Center;
        label.Classes.Add("Meta");
        panel.Children.Add(label);

        // SelectedItem binds two-way by default in Avalonia, so picking an entry writes the chosen
        // day count back to PeriodDays. The options list comes from PeriodOptions, so the selected
        // value must be one of its items to show as selected.
        var period = new ComboBox { MinWidth = 90, VerticalAlignment = VerticalAlignment.Center };
        period.Bind(ItemsControl.ItemsSourceProperty, new Binding("PeriodOptions"));
        period.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("PeriodDays"));
        panel.Children.Add(period);

        return panel;
    }

    private static StackPanel BuildToolbar()
    {
        // Spacing is zero because these actions are handed to ToolbarOverflow rather than laid out
        // directly in the toolbar row.
        var actions = new StackPanel { Spacing = 0 };
        actions.Children.Add(ToolbarButton("SaveIcon", "ExportCommand", "Export"));
        actions.Children.Add(ToolbarButton("RotateIcon", "RefreshCommand", "Refresh"));

        var panel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        BindResource(panel, StackPanel.SpacingProperty, "GapDefault");
        panel.Children.Add(new ToolbarOverflow { Actions = actions });
        return panel;
    }

    /// <summary>
    /// Builds one toolbar entry from three keys: the icon resource, the command path on the
    /// DataContext and the localization key for the label.
    /// </summary>
    private static ToolbarAction ToolbarButton(string iconKey, string commandPath, string textKey)
    {
        var action = new ToolbarAction();
        BindResource(action, ToolbarAction.IconProperty, iconKey);
        action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
        SetLocalized(action, ToolbarAction.TextProperty, textKey);
        return action;
    }

    /// <summary>
    /// The cards appear top to bottom in the order they are added: stages, sources, first response,
    /// losses, appointments, viewings, agents. Reordering these calls reorders the page.
    /// </summary>
    private Panel BuildPageContent()
    {
        var sections = new StackPanel { Margin = new Thickness(0, 8, 0, 16) };
        BindResource(sections, StackPanel.SpacingProperty, "GapGroup");
        sections.Children.Add(BuildStageCard());
        sections.Children.Add(BuildSourceCard());
        sections.Children.Add(BuildResponseCard());
        sections.Children.Add(BuildLossCard());
        sections.Children.Add(BuildAppointmentsCard());
        sections.Children.Add(BuildViewingsCard());
        sections.Children.Add(BuildAgentsCard());

        // Disabling the horizontal scrollbar constrains the content to the viewport width, so the
        // cards stretch to fit rather than scrolling sideways.
        var scroll = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = sections
        };

        var banner = new SaveErrorBanner();
        Grid.SetRowSpan(banner, 99);
        Grid.SetColumnSpan(banner, 99);

        // The banner is added after the scroll viewer, so it draws on top of the report content in
        // the same cell.
        var root = new Panel();
        root.Children.Add(scroll);
        root.Children.Add(banner);
        return root;
    }

    /// <summary>
    /// The empty state and the chart are bound to opposite tests of StageSeries.Length, so exactly
    /// one of them is visible at a time.
    /// </summary>
    private static Border BuildStageCard()
    {
        var empty = new EmptyState { Height = 220 };
        // The "!" prefix negates the value as a boolean, so the loading indicator shows until
        // IsLoaded becomes true.
        empty.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
        empty.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
        empty.Bind(EmptyState.RetryCommandProperty, new Binding("RefreshCommand"));
        // A zero length negates to true, so the empty state shows. For example, Length 0 gives !0
        // = true, and Length 3 gives !3 = false.
        empty.Bind(Visual.IsVisibleProperty, new Binding("!StageSeries.Length"));
        SetLocalized(empty, EmptyState.MessageProperty, "NothingToReport");

        var pie = new PieChart();
        Grid.SetColumn(pie, 0);
        pie.Bind(PieChart.SeriesProperty, new Binding("StageSeries"));
        pie.LegendPosition = LegendPosition.Right;

        var reachedHeader = LocalizedText("StageReachedHeader", "Micro");
        Grid.SetColumn(reachedHeader, 1);
        reachedHeader.MinWidth = 40;
        reachedHeader.TextAlignment = TextAlignment.Right;
        BindResource(reachedHeader, Layoutable.MarginProperty, "GapComfortableRight");

        var passHeader = LocalizedText("StagePassHeader", "Micro");
        Grid.SetColumn(passHeader, 2);

        // The header grid uses its own column widths, independent of the chart grid below, to line
        // up the two header labels above the stage rows.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("130,Auto,*,Auto") };
        header.Children.Add(reachedHeader);
        header.Children.Add(passHeader);

        var stages = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<StageRow>((_, _) => BuildPassRateRow())
        };
        stages.Bind(ItemsControl.ItemsSourceProperty, new Binding("Stages"));

        var legend = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(legend, 1);
        BindResource(legend, StackPanel.SpacingProperty, "GapTight");
        legend.Children.Add(header);
        legend.Children.Add(stages);

        var chart = new Grid { ColumnDefinitions = new ColumnDefinitions("260,*"), Height = 220 };
        // The double negation turns the length into a plain boolean. Length 3 gives !!3 = true,
        // and length 0 gives false, mirroring the empty state's binding above.
        chart.Bind(Visual.IsVisibleProperty, new Binding("!!StageSeries.Length"));
        chart.Children.Add(pie);
        chart.Children.Add(legend);

        return Card(LocalizedText("StageConversion", "SectionTitle"), empty, chart);
    }

    private Border BuildSourceCard()
    {
        var chart = new CartesianChart { Height = 220 };
        // The chart, legend and source rows all bind to HasSources, while the no-data text binds
        // to its negation. Either the data block or the message is shown, never both.
        chart.Bind(Visual.IsVisibleProperty, new Binding("HasSources"));
        chart.Bind(CartesianChart.SeriesProperty, new Binding("SourceSeries"));
        chart.Bind(CartesianChart.XAxesProperty, new Binding("SourceXAxes"));
        chart.Bind(CartesianChart.YAxesProperty, new Binding("SourceYAxes"));
        chart.LegendPosition = LegendPosition.Top;

        var noData = new TextBlock();
        noData.Bind(Visual.IsVisibleProperty, new Binding("!HasSources"));
        SetLocalized(noData, TextBlock.TextProperty, "NoPipelineData");
        noData.Opacity = 0.55;
        noData.Classes.Add("Body");

        var won = LocalizedText("Won", "Micro");
        BindResource(won, TextBlock.ForegroundProperty, "GreenBrush");
        var lost = LocalizedText("Lost", "Micro");
        BindResource(lost, TextBlock.ForegroundProperty, "RedBrush");
        var open = LocalizedText("CrmStillOpen", "Micro");

        // The 130 left margin pushes the won/lost/open legend to the right of the space occupied
        // by row labels.
        var legend = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(130, 0, 0, 6) };
        BindResource(legend, StackPanel.SpacingProperty, "GapDefault");
        legend.Bind(Visual.IsVisibleProperty, new Binding("HasSources"));
        legend.Children.Add(won);
        legend.Children.Add(lost);
        legend.Children.Add(open);

        var sources = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<SourceRow>((_, _) => BuildConversionRow())
        };
        sources.Bind(ItemsControl.ItemsSourceProperty, new Binding("Sources"));
        sources.Bind(Visual.IsVisibleProperty, new Binding("HasSources"));

        return Card(LocalizedText("SourcePerformance", "SectionTitle"), chart, noData, legend, sources);
    }

    private static Border BuildResponseCard()
    {
        var blocks = new[]
        {
            StatBlock("MedianResponseText", "StatValue", "MedianResponse"),
            StatBlock("WithinOneDayText", "Title", "WithinOneDay", "GreenBrush"),
            StatBlock("NeverAnsweredText", "Title", "NeverAnswered", "GoldBrush")
        };

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*") };
        // Each block takes the grid column matching its index: blocks 0, 1 and 2 land in the three
        // equal star columns. Adding a fourth block would also need a fourth column definition.
        for (var i = 0; i < blocks.Length; i++)
        {
            Grid.SetColumn(blocks[i], i);
            BindResource(blocks[i], StackPanel.SpacingProperty, "GapTight");
            grid.Children.Add(blocks[i]);
        }

        return Card(LocalizedText("FirstResponse", "SectionTitle"), grid);
    }

    private static Border BuildLossCard()
    {
        var losses = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<LossRow>((_, _) => BuildLossRowTemplate())
        };
        losses.Bind(ItemsControl.ItemsSourceProperty, new Binding("Losses"));

        var card = Card(LocalizedText("LossReasons", "SectionTitle"), losses);
        // Visibility is bound on the whole card, so the section, including its title, disappears
        // when HasLosses is false.
        card.Bind(Visual.IsVisibleProperty, new Binding("HasLosses"));
        return card;
    }

    private static Border BuildAppointmentsCard()
    {
        // The missed rate leads in the larger StatValue style, followed by total, honored, missed
        // and open counts laid out left to right.
        var stats = StatRow(
            StatBlock("MissedRateText", "StatValue", "CrmAppointmentsMissedRate"),
            StatBlock("AppointmentsTotalText", "Title", "CrmAppointmentsTotal"),
            StatBlock("AppointmentsHonoredText", "Title", "AgendaStatus_Honored"),
            StatBlock("AppointmentsMissedText", "Title", "AgendaStatus_Missed"),
            StatBlock("AppointmentsOpenText", "Title", "CrmAppointmentsOpen"));

        var card = Card(LocalizedText("CrmAppointmentsTitle", "SectionTitle"), stats);
        card.Bind(Visual.IsVisibleProperty, new Binding("HasAppointments"));
        return card;
    }

    private static Border BuildViewingsCard()
    {
        var stats = StatRow(
            StatBlock("ViewingsTotalText", "StatValue", "CrmViewingsTotal"),
            StatBlock("ViewingsWithoutFeedbackText", "Title", "CrmViewingsNoFeedback"),
            StatBlock("ViewingsPerWonText", "Title", "CrmViewingsPerWon"));

        var viewings = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ViewingRow>((_, _) => BuildViewingRowTemplate())
        };
        viewings.Bind(ItemsControl.ItemsSourceProperty, new Binding("Viewings"));

        var card = Card(LocalizedText("CrmViewingsTitle", "SectionTitle"), stats, viewings);
        card.Bind(Visual.IsVisibleProperty, new Binding("HasViewings"));
        return card;
    }

    private static Border BuildAgentsCard()
    {
        var noActivity = new TextBlock();
        noActivity.Bind(Visual.IsVisibleProperty, new Binding("!HasAgents"));
        SetLocalized(noActivity, TextBlock.TextProperty, "NoActivityYet");
        noActivity.Opacity = 0.55;
        noActivity.Classes.Add("Body");

        // The six column widths match the six HeaderCell indices 0 to 5. The first column takes
        // the remaining width for the user name.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,90,90,90,110,110") };
        header.Bind(Visual.IsVisibleProperty, new Binding("HasAgents"));
        header.Children.Add(HeaderCell("User", 0));
        header.Children.Add(HeaderCell("Activity", 1));
        header.Children.Add(HeaderCell("Call", 2));
        header.Children.Add(HeaderCell("Meeting", 3));
        header.Children.Add(HeaderCell("FollowUp", 4));
        header.Children.Add(HeaderCell("Clients", 5));

        var agents = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<AgentRow>((_, _) => BuildAgentRowTemplate())
        };
        agents.Bind(ItemsControl.ItemsSourceProperty, new Binding("Agents"));
        agents.Bind(Visual.IsVisibleProperty, new Binding("HasAgents"));

        return Card(LocalizedText("AgentActivity", "SectionTitle"), noActivity, header, agents);
    }

    /// <summary>
    /// Column 0 keeps default alignment, and every later column is right-aligned so headers sit
    /// over the right edges of their fixed-width cells.
    /// </summary>
    private static TextBlock HeaderCell(string key, int column)
    {
        var cell = LocalizedText(key, "Micro");
        Grid.SetColumn(cell, column);
        if (column > 0)
            cell.TextAlignment = TextAlignment.Right;
        return cell;
    }

    /// <summary>
    /// Callers pass the section title first and then the body controls. They are stacked vertically
    /// in the order given, and the surrounding border takes its radius, padding, background and
    /// border from theme resources.
    /// </summary>
    private static Border Card(params Control[] children)
    {
        var content = new StackPanel();
        BindResource(content, StackPanel.SpacingProperty, "GapComfortable");
        content.Children.AddRange(children);

        var card = new Border { Child = content };
        BindResource(card, Border.CornerRadiusProperty, "CornerRadiusSurface");
        BindResource(card, Decorator.PaddingProperty, "PaddingComponent");
        BindResource(card, Border.BackgroundProperty, "AppCardBrush");
        BindResource(card, Border.BorderBrushProperty, "CardBorderBrush");
        BindResource(card, Border.BorderThicknessProperty, "BorderThin");
        return card;
    }

    private static StackPanel StatRow(params Control[] blocks)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        BindResource(row, StackPanel.SpacingProperty, "GapGroup");
        row.Children.AddRange(blocks);
        return row;
    }

    /// <summary>
    /// Stacks a bound value above a localized Meta label. When valueBrushKey is null, the value
    /// keeps the foreground its style class gives it.
    /// </summary>
    private static StackPanel StatBlock(string valuePath, string valueClass, string labelKey, string? valueBrushKey = null)
    {
        var value = new TextBlock();
        value.Bind(TextBlock.TextProperty, new Binding(valuePath));
        value.Classes.Add(valueClass);
        if (valueBrushKey != null)
            BindResource(value, TextBlock.ForegroundProperty, valueBrushKey);

        var block = new StackPanel();
        block.Children.Add(value);
        block.Children.Add(LocalizedText(labelKey, "Meta"));
        return block;
    }

    private static TextBlock LocalizedText(string key, string cssClass)
    {
        var text = new TextBlock();
        SetLocalized(text, TextBlock.TextProperty, key);
        text.Classes.Add(cssClass);
        return text;
    }

    /// <summary>
    /// GetResourceObservable pushes a new value whenever the resource under that key changes, so
    /// the target follows resource updates such as a theme switch instead of keeping the value it
    /// had at creation.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // ProvideValue is called with a null service provider. The result is either a binding or a
        // plain value, and both branches are needed because applying a binding with SetValue would
        // store the binding object rather than its text.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
