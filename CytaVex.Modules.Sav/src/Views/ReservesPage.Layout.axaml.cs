/*
 * Builds the reserves list page in code: a shell whose title, subtitle, toolbar, content and
 * footer are filled by separate builder methods, each returning a control tree. Controls reach the
 * view model only through string binding paths resolved against the inherited DataContext, so a
 * renamed view-model property makes the matching binding fail at run time rather than at build
 * time. Localized text goes through SetLocalized. Spacing and padding come from application
 * resources read once at build time, while brushes come from resource observables that keep
 * following changes. The same RefreshCommand is reached from the filter button's apply action, the
 * overflow refresh action and the empty state's retry.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

/// <summary>
/// Vue Avalonia : liste des réserves.
/// </summary>
public partial class ReservesPage : ReactiveUserControl<ReservesViewModel>
{
    private void BuildLayout()
    {
        var shell = new ListPageShell();
        Content = shell;
        // The title key goes through the localization extension; if that yields a binding, the
        // title keeps tracking it instead of holding one fixed string.
        SetLocalized(shell, ListPageShell.TitleProperty, "Reserves");

        shell.Subtitle = BuildSubtitle();
        shell.Toolbar = BuildToolbar();
        shell.PageContent = BuildPageContent();
        shell.Footer = new PaginationFooter();
    }

    private Control BuildSubtitle()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Spacing is read from application resources once, so a later change to GapComfortable
        // does not reach this panel, unlike the brushes bound with DynamicResource further down.
        panel.SetValue(StackPanel.SpacingProperty, StaticResource("GapComfortable"));

        var summary = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        summary.Classes.Add("Meta");
        summary.Bind(TextBlock.TextProperty, new Binding("SummaryText"));
        panel.Children.Add(summary);

        var overdueOnly = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
        // Two-way, so ticking the box writes OverdueOnly back to the view model instead of only
        // reflecting it.
        overdueOnly.Bind(ToggleButton.IsCheckedProperty, new Binding("OverdueOnly") { Mode = BindingMode.TwoWay });
        SetLocalized(overdueOnly, ContentControl.ContentProperty, "ReserveOverdueOnly");
        panel.Children.Add(overdueOnly);

        return panel;
    }

    private Control BuildToolbar()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        panel.SetValue(StackPanel.SpacingProperty, StaticResource("GapDefault"));

        // A fixed 200-pixel width keeps the box the same size whatever its text, since a
        // horizontal stack panel would otherwise size it to its content.
        var search = new TextBox { Width = 200d };
        search.Classes.Add("Search");
        SetLocalized(search, TextBox.WatermarkProperty, "Search");
        // Two-way: each edit pushes the text into the view model's Search property.
        search.Bind(TextBox.TextProperty, new Binding("Search") { Mode = BindingMode.TwoWay });
        panel.Children.Add(search);

        var filter = new FilterButton();
        filter.Bind(FilterButton.ActiveCountProperty, new Binding("ActiveFilterCount"));
        // Applying the filter runs RefreshCommand, the same command as the overflow refresh action
        // and the empty-state retry.
        filter.Bind(FilterButton.ApplyCommandProperty, new Binding("RefreshCommand"));
        filter.Bind(FilterButton.ResetCommandProperty, new Binding("ResetFiltersCommand"));
        // The popup content is built eagerly here, together with the rest of the toolbar.
        filter.FilterContent = BuildFilterContent();
        panel.Children.Add(filter);

        var newReserve = new Button();
        newReserve.Classes.Add("Primary");
        newReserve.SetValue(TemplatedControl.PaddingProperty, StaticResource("PaddingControl"));
        newReserve.SetValue(TemplatedControl.CornerRadiusProperty, StaticResource("CornerRadiusControl"));
        newReserve.Bind(Button.CommandProperty, new Binding("NewCommand"));
        SetLocalized(newReserve, ContentControl.ContentProperty, "ReserveNew");
        panel.Children.Add(newReserve);

        var overflow = new ToolbarOverflow();
        // The refresh and clearance report actions go into this zero-spacing panel, which the
        // overflow control receives as its Actions.
        var actions = new StackPanel { Spacing = 0d };
        overflow.Actions = actions;

        var refresh = new ToolbarAction();
        refresh.SetValue(ToolbarAction.IconProperty, StaticResource("RotateIcon"));
        refresh.Bind(ToolbarAction.CommandProperty, new Binding("RefreshCommand"));
        SetLocalized(refresh, ToolbarAction.TextProperty, "Refresh");
        actions.Children.Add(refresh);

        var clearanceReport = new ToolbarAction();
        clearanceReport.SetValue(ToolbarAction.IconProperty, StaticResource("DocumentFileIcon"));
        clearanceReport.Bind(ToolbarAction.CommandProperty, new Binding("ClearanceReportCommand"));
        SetLocalized(clearanceReport, ToolbarAction.TextProperty, "ClearanceReportAction");
        actions.Children.Add(clearanceReport);

        panel.Children.Add(overflow);

        return panel;
    }

    private Control BuildFilterContent()
    {
        var panel = new StackPanel();
        panel.SetValue(StackPanel.SpacingProperty, StaticResource("GapTight"));

        var statusLabel = new TextBlock();
        statusLabel.Classes.Add("PopupSectionLabel");
        SetLocalized(statusLabel, TextBlock.TextProperty, "Status");
        panel.Children.Add(statusLabel);

        var statuses = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        statuses.Bind(ItemsControl.ItemsSourceProperty, new Binding("Statuses"));
        statuses.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("StatusFilter") { Mode = BindingMode.TwoWay });
        // The factory ignores both the item and its parent, so every status item gets a fresh
        // control from BuildStatusOption, which reads the item through its inherited DataContext.
        statuses.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildStatusOption());
        panel.Children.Add(statuses);

        var severityLabel = new TextBlock();
        severityLabel.Classes.Add("PopupSectionLabel");
        SetLocalized(severityLabel, TextBlock.TextProperty, "ReserveSeverity");
        panel.Children.Add(severityLabel);

        var severities = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        severities.Bind(ItemsControl.ItemsSourceProperty, new Binding("Severities"));
        severities.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SeverityFilter") { Mode = BindingMode.TwoWay });
        severities.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildSeverityOption());
        panel.Children.Add(severities);

        return panel;
    }

    private Control BuildPageContent()
    {
        // Row 0 holds the error border at its natural height; row 1 takes the rest and is shared
        // by the empty state and the reserves grid.
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        grid.SetValue(Layoutable.MarginProperty, StaticResource("GapGroupX"));

        var errorBorder = new Border();
        Grid.SetRow(errorBorder, 0);
        // The converter hides the border while ErrorMessage is null or empty, so the Auto row
        // collapses to zero height when there is no message.
        errorBorder.Bind(Visual.IsVisibleProperty, new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty });
        errorBorder.SetValue(Layoutable.MarginProperty, StaticResource("GapDefaultBottom"));
        errorBorder.SetValue(Decorator.PaddingProperty, StaticResource("PaddingControl"));
        errorBorder.SetValue(Border.CornerRadiusProperty, StaticResource("CornerRadiusSurface"));
        // Bound as a dynamic resource, so a change to LightRedBrush recolours the border without
        // rebuilding it.
        errorBorder.Bind(Border.BackgroundProperty, DynamicResource("LightRedBrush"));

        var errorText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        errorText.Classes.Add("Meta");
        errorText.Bind(TextBlock.ForegroundProperty, DynamicResource("RedBrush"));
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        errorBorder.Child = errorText;
        grid.Children.Add(errorBorder);

        var emptyState = new EmptyState();
        // The leading ! negates the bound value: the empty state reports loading while IsLoaded is
        // false.
        emptyState.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
        emptyState.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
        emptyState.Bind(EmptyState.RetryCommandProperty, new Binding("RefreshCommand"));
        Grid.SetRow(emptyState, 1);
        // Visibility is the negation of HasReserves, the exact opposite of the data grid's
        // binding, so only one of the two shows in row 1.
        emptyState.Bind(Visual.IsVisibleProperty, new Binding("!HasReserves"));
        SetLocalized(emptyState, EmptyState.MessageProperty, "ReserveNone");
        SetLocalized(emptyState, EmptyState.HintProperty, "ReserveNoneHint");
        grid.Children.Add(emptyState);

        grid.Children.Add(BuildReservesGrid());

        var saveErrorBanner = new SaveErrorBanner();
        // A row span of 99 exceeds the two rows, so the banner covers the whole grid from row 0.
        // Because it is added last, it is drawn above the other children.
        Grid.SetRowSpan(saveErrorBanner, 99);
        grid.Children.Add(saveErrorBanner);

        return grid;
    }

    private Control BuildReservesGrid()
    {
        // Read-only, so cells never enter edit mode; row interaction goes through the behavior
        // below.
        var dataGrid = new DataGrid { IsReadOnly = true };
        Grid.SetRow(dataGrid, 1);
        dataGrid.Bind(Visual.IsVisibleProperty, new Binding("HasReserves"));
        // Details are shown for every row at once, not only the selected one, using the
        // RowDetailsTemplate set below.
        dataGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
        dataGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("Reserves"));

        // A behavior has no DataContext of its own, so the command is read from the grid's.
        var behavior = new DataGridBehavior();
        behavior.Bind(DataGridBehavior.RowCommandProperty, new Binding("DataContext.DetailCommand") { Source = dataGrid });
        Interaction.GetBehaviors(dataGrid).Add(behavior);

        var numberColumn = TemplateColumn("Number", 1.2, () => BuildNumberCell());
        // The number column fits the whole number; the star columns share what is left.
        numberColumn.Width = DataGridLength.Auto;
        dataGrid.Columns.Add(numberColumn);
        dataGrid.Columns.Add(TemplateColumn("Severity", 1.3, () => BuildSeverityCell()));
        dataGrid.Columns.Add(TextColumn("Property", 1.8, "PropertyLabel"));
        dataGrid.Columns.Add(TemplateColumn("Description", 2.6, () => BuildDescriptionCell()));
        dataGrid.Columns.Add(TextColumn("Location", 1.6, "Location"));
        dataGrid.Columns.Add(TextColumn("Client", 1.8, "ClientName"));
        dataGrid.Columns.Add(TemplateColumn("Planned", 1.8, () => BuildPlannedCell()));
        dataGrid.Columns.Add(TemplateColumn("Age", 1.4, () => BuildAgeCell()));
        dataGrid.Columns.Add(TemplateColumn("Status", 2, () => BuildStatusCell()));

        // The actions column has no header key and a fixed 44-pixel width, so it keeps its size
        // while the star columns stretch.
        var actionsColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(44),
            CellTemplate = new FuncDataTemplate<ReserveRow>((_, _) => BuildActionsCell())
        };
        actionsColumn.CellStyleClasses.Add("IsClickAbleElement");
        actionsColumn.CellStyleClasses.Add("Flush");
        dataGrid.Columns.Add(actionsColumn);

        // Uses the same factory pattern that ignores the item: each row gets its own control from
        // BuildRowDetails, which sees that row's ReserveRow as its DataContext.
        dataGrid.RowDetailsTemplate = new FuncDataTemplate<ReserveRow>((_, _) => BuildRowDetails());

        return dataGrid;
    }

    /// <summary>
    /// Star widths share the space left after the fixed 44-pixel actions column and the number
    /// column. The eight star columns total 14.3. Description gets 2.6 / 14.3, about 18.2% of
    /// that space.
    /// </summary>
    private DataGridTemplateColumn TemplateColumn(string headerKey, double stars, Func<Control> buildCell)
    {
        // The template wraps buildCell so that a new control is built each time the grid creates a
        // cell. The item argument goes unused because the cell inherits its row as DataContext.
        var column = new DataGridTemplateColumn
        {
            Width = new DataGridLength(stars, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<ReserveRow>((_, _) => buildCell())
        };
        SetLocalized(column, DataGridColumn.HeaderProperty, headerKey);
        return column;
    }

    private DataGridTextColumn TextColumn(string headerKey, double stars, string path)
    {
        // The cell text binds directly to the given path on the row item, for example ClientName,
        // with no template.
        var column = new DataGridTextColumn
        {
            Width = new DataGridLength(stars, DataGridLengthUnitType.Star),
            Binding = new Binding(path)
        };
        SetLocalized(column, DataGridColumn.HeaderProperty, headerKey);
        // Each text column's foreground follows GrayBrush2 as a dynamic resource, so it updates
        // along with that resource.
        column.Bind(DataGridTextColumn.ForegroundProperty, DynamicResource("GrayBrush2"));
        return column;
    }

    /// <summary>
    /// Looks the key up in application resources at call time; with no current Application the
    /// result is null.
    /// </summary>
    private static object? StaticResource(string key) =>
        Application.Current?.FindResource(key);

    /// <summary>
    /// Returns an observable over this control's resource lookup that emits again when the resource
    /// changes, so bound targets update without being rebuilt.
    /// </summary>
    private IObservable<object?> DynamicResource(string key) =>
        this.GetResourceObservable(key);

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // Runs the localization markup extension from code, with TargetProvider telling it which
        // object and property it serves. A binding result is bound so the value can follow later
        // changes; any other result is stored once as a plain value.
        var value = new LanguageLocalizeExtension(key).ProvideValue(new TargetProvider(target, property));
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// A minimal service provider for ProvideValue, offering only itself as the description of the
    /// target.
    /// </summary>
    private sealed class TargetProvider : IServiceProvider, IProvideValueTarget
    {
        public TargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Returns itself for any type it implements, such as IProvideValueTarget or
        /// IServiceProvider, and null for every other service a markup extension may ask for.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
