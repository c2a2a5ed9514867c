/*
 * Builds the leases list page's whole visual tree in code rather than markup. Populate creates a
 * ListPageShell, makes it the page content and fills its title, subtitle, toolbar, body and
 * footer. BuildToolbar and BuildContent assemble those sections from small factory helpers, so
 * every banner button, caption, date picker and template column is styled the same way. Nearly all
 * bindings are plain property-name paths that resolve against the data context the controls
 * inherit from the page. Text comes through SetLocalized and theme values through StaticResource,
 * and both resolve when the controls are built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Rentals.ViewModels;

namespace CytaVex.Modules.Rentals.Views;

public partial class LeasesPage : ReactiveUserControl<LeasesViewModel>
{
    /// <summary>
    /// Entry point that fills an existing page. It replaces page.Content with a new shell each time
    /// it runs, so any earlier content is discarded.
    /// </summary>
    private static void Populate(IServiceProvider services, LeasesPage page)
    {
        var shell = new ListPageShell();
        page.Content = shell;
        // SetLocalized either binds the title to the localized value or sets it once, depending on
        // what the localization extension returns.
        SetLocalized(shell, ListPageShell.TitleProperty, "Leases", services);

        var summary = new TextBlock();
        summary.Classes.Add("Meta");
        summary.SetValue(Layoutable.MarginProperty, StaticResource("GapTightTop"));
        // The indexer with ! creates a binding, so SummaryText is read from the data context that
        // the TextBlock inherits through the shell.
        summary[!TextBlock.TextProperty] = new Binding("SummaryText");
        shell.Subtitle = summary;

        shell.Toolbar = BuildToolbar(services);
        shell.PageContent = BuildContent(services);

        var footer = new PaginationFooter();
        // The pager is hidden while there are no leases, which matches the data grid's visibility
        // rule.
        footer[!Visual.IsVisibleProperty] = new Binding("HasLeases");
        shell.Footer = footer;
    }

    /// <summary>
    /// Children are added left to right: search box, filter button, new-lease button and an
    /// overflow menu.
    /// </summary>
    private static StackPanel BuildToolbar(IServiceProvider services)
    {
        var toolbar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        // If the GapDefault key is missing, StaticResource yields UnsetValue, which leaves Spacing
        // at its default instead of throwing.
        toolbar.SetValue(StackPanel.SpacingProperty, StaticResource("GapDefault"));

        var search = new TextBox { Width = 200, VerticalAlignment = VerticalAlignment.Center };
        search.Classes.Add("Search");
        SetLocalized(search, TextBox.WatermarkProperty, "SearchHere", services);
        // TwoWay makes each edit write back to SearchText. A OneWay binding would leave the search
        // box display-only.
        search[!TextBox.TextProperty] = new Binding("SearchText", BindingMode.TwoWay);
        toolbar.Children.Add(search);

        var filter = new FilterButton();
        filter[!FilterButton.ActiveCountProperty] = new Binding("ActiveFilterCount");
        // Applying filters runs the same RefreshCommand as the refresh action and the empty-state
        // retry.
        filter[!FilterButton.ApplyCommandProperty] = new Binding("RefreshCommand");
        filter[!FilterButton.ResetCommandProperty] = new Binding("ResetFiltersCommand");

        var filterContent = new StackPanel();
        filterContent.SetValue(StackPanel.SpacingProperty, StaticResource("GapComfortable"));
        // Each section pairs an options collection path with the property path that holds the
        // chosen value. For example, StatusOptions supplies the items and StatusFilter holds the
        // selection.
        filterContent.Children.Add(CreateFilterSection("Status", "StatusOptions", "StatusFilter",
            new FuncDataTemplate<LeaseStatusOption>((_, _) => BuildStatusOptionItem()), services));
        filterContent.Children.Add(CreateFilterSection("LeaseEndingWithin", "HorizonOptions", "EndingWithinMonths",
            new FuncDataTemplate<LeaseHorizonOption>((_, _) => BuildHorizonOptionItem()), services));

        var arrearsOnly = new CheckBox();
        // Two-way so that ticking the box updates WithArrearsOnly before RefreshCommand is
        // applied.
        arrearsOnly[!ToggleButton.IsCheckedProperty] = new Binding("WithArrearsOnly", BindingMode.TwoWay);
        SetLocalized(arrearsOnly, ContentControl.ContentProperty, "LeaseWithArrearsOnly", services);
        filterContent.Children.Add(arrearsOnly);

        filter.FilterContent = filterContent;
        toolbar.Children.Add(filter);

        var newLease = new Button();
        newLease.Classes.Add("Primary");
        newLease[!Button.CommandProperty] = new Binding("NewLeaseCommand");
        SetLocalized(newLease, ContentControl.ContentProperty, "LeaseNew", services);
        toolbar.Children.Add(newLease);

        var refresh = new ToolbarAction();
        refresh.SetValue(ToolbarAction.IconProperty, StaticResource("RotateIcon"));
        refresh[!ToolbarAction.CommandProperty] = new Binding("RefreshCommand");
        SetLocalized(refresh, ToolbarAction.TextProperty, "Refresh", services);

        var columns = new ColumnsMenuSection();
        columns[!ColumnsMenuSection.ColumnsProperty] = new Binding("Columns");

        // Zero spacing stacks the overflow entries flush, one under the other.
        var actions = new StackPanel { Spacing = 0 };
        actions.Children.Add(refresh);
        actions.Children.Add(columns);
        // Refresh and the column chooser are placed in the overflow menu, not directly on the
        // toolbar.
        toolbar.Children.Add(new ToolbarOverflow { Actions = actions });

        return toolbar;
    }

    /// <summary>
    /// Builds a localized label above a stretched combo box for one filter.
    /// </summary>
    private static StackPanel CreateFilterSection(string labelKey, string optionsPath, string valuePath, IDataTemplate itemTemplate, IServiceProvider services)
    {
        var section = new StackPanel();
        section.SetValue(StackPanel.SpacingProperty, StaticResource("GapTight"));

        var label = new TextBlock();
        label.Classes.Add("PopupSectionLabel");
        SetLocalized(label, TextBlock.TextProperty, labelKey, services);
        section.Children.Add(label);

        var options = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            SelectedValueBinding = new Binding("Value"),
            ItemTemplate = itemTemplate
        };
        options[!ItemsControl.ItemsSourceProperty] = new Binding(optionsPath);
        options[!SelectingItemsControl.SelectedValueProperty] = new Binding(valuePath);
        section.Children.Add(options);

        return section;
    }

    private static Grid BuildContent(IServiceProvider services)
    {
        // Rows: 0 error banner; 1 terminate and notice banners, which share this row; 2 settle
        // banner; 3 deposit banner; 4 data grid and empty state. Auto rows take no height while
        // their banner is invisible.
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*") };
        grid.SetValue(Layoutable.MarginProperty, StaticResource("GapGroupX"));

        var errorText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        errorText.Classes.Add("Meta");
        // DynamicResourceExtension keeps the brush linked to the resource, so a theme change
        // recolours the text.
        errorText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("RedBrush");
        errorText[!TextBlock.TextProperty] = new Binding("ErrorMessage");
        grid.Children.Add(CreateBanner(0, "HasError", "LightRedBrush", errorText));

        var terminate = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        var reason = new TextBox();
        Grid.SetColumn(reason, 0);
        SetLocalized(reason, TextBox.WatermarkProperty, "LeaseTerminationReason", services);
        reason[!TextBox.TextProperty] = new Binding("TerminationReason", BindingMode.TwoWay);
        terminate.Children.Add(reason);
        // Column indexes must match the terminate grid's definitions. The reason box fills the
        // star column and the two buttons sit in the Auto columns at its right.
        terminate.Children.Add(CreateBarButton(1, "ConfirmTerminateCommand", "Confirm", services, "HasLightHoverAndPressedBackground", "RedTextOnHoverAndPressed"));
        terminate.Children.Add(CreateBarButton(2, "DismissTerminateCommand", "Close", services));
        grid.Children.Add(CreateBanner(1, "IsTerminating", "LightYellowBrush", terminate));

        // Columns 1 and 4 are fixed 8-pixel gaps before each date picker. The star column 6 pushes
        // the Confirm and Close buttons (7, 8) to the right edge.
        var notice = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto,Auto,8,Auto,*,Auto,Auto") };
        var receivedLabel = CreateCaption(0);
        SetLocalized(receivedLabel, TextBlock.TextProperty, "LeaseNoticeReceived", services);
        notice.Children.Add(receivedLabel);
        notice.Children.Add(CreateDatePicker(2, "NoticeReceivedDate"));
        var effectiveLabel = CreateCaption(3);
        // Adds a left gap so the effective-date caption is separated from the received-date picker
        // in column 2.
        effectiveLabel.SetValue(Layoutable.MarginProperty, StaticResource("GapDefaultLeft"));
        SetLocalized(effectiveLabel, TextBlock.TextProperty, "LeaseNoticeEffective", services);
        notice.Children.Add(effectiveLabel);
        notice.Children.Add(CreateDatePicker(5, "NoticeEffectiveDate"));
        notice.Children.Add(CreateBarButton(7, "ConfirmNoticeCommand", "Confirm", services, "HasLightHoverAndPressedBackground"));
        notice.Children.Add(CreateBarButton(8, "DismissNoticeCommand", "Close", services));
        grid.Children.Add(CreateBanner(1, "IsNoticing", "LightYellowBrush", notice));

        // The note box takes the star column 2, so the outcome combo stays at its content width
        // and the buttons are pushed right.
        var deposit = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto") };
        var depositCaption = CreateCaption(0);
        depositCaption[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SaturatedBlueBrush");
        depositCaption.SetValue(Layoutable.MarginProperty, StaticResource("GapDefaultRight"));
        depositCaption[!TextBlock.TextProperty] = new Binding("DepositCaption");
        deposit.Children.Add(depositCaption);
        var outcome = new ComboBox
        {
            MinWidth = 140,
            VerticalAlignment = VerticalAlignment.Center,
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildDepositOutcomeItem())
        };
        Grid.SetColumn(outcome, 1);
        outcome.SetValue(Layoutable.MarginProperty, StaticResource("GapDefaultRight"));
        outcome[!ItemsControl.ItemsSourceProperty] = new Binding("DepositOutcomeOptions");
        outcome[!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedDepositOutcome", BindingMode.TwoWay);
        deposit.Children.Add(outcome);
        var note = new TextBox();
        Grid.SetColumn(note, 2);
        SetLocalized(note, TextBox.WatermarkProperty, "LeaseDepositNoteHint", services);
        note[!TextBox.TextProperty] = new Binding("DepositNote", BindingMode.TwoWay);
        deposit.Children.Add(note);
        deposit.Children.Add(CreateBarButton(3, "ConfirmDepositCommand", "Confirm", services, "Primary"));
        deposit.Children.Add(CreateBarButton(4, "DismissDepositCommand", "Close", services));
        // Added before the settle banner but placed in row 3, so it appears below settle. Row
        // order, not child order, sets the vertical position.
        grid.Children.Add(CreateBanner(3, "IsSettlingDeposit", "BlueBackgroundBrush", deposit));

        // Every column is Auto, so the buttons follow the payment method combo directly instead of
        // aligning to the right edge.
        var settle = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,Auto") };
        var settleCaption = CreateCaption(0);
        settleCaption[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("SaturatedBlueBrush");
        settleCaption[!TextBlock.TextProperty] = new Binding("SettleCaption");
        settle.Children.Add(settleCaption);
        // Minimum 0 blocks negative amounts. Each step adds 1000, and "0.##" shows at most two
        // decimals, e.g. 1500.5 displays as "1500.5" and 1200 as "1200".
        var amount = new NumericUpDown { Width = 180, Minimum = 0, Increment = 1000, FormatString = "0.##" };
        Grid.SetColumn(amount, 1);
        amount.SetValue(Layoutable.MarginProperty, StaticResource("GapComfortableLeft"));
        amount[!NumericUpDown.ValueProperty] = new Binding("SettleAmount", BindingMode.TwoWay);
        settle.Children.Add(amount);
        var method = new ComboBox
        {
            Width = 150,
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildPaymentMethodItem())
        };
        Grid.SetColumn(method, 2);
        method.SetValue(Layoutable.MarginProperty, StaticResource("GapDefaultLeft"));
        method[!ItemsControl.ItemsSourceProperty] = new Binding("PaymentMethods");
        method[!SelectingItemsControl.SelectedItemProperty] = new Binding("SettleMethod", BindingMode.TwoWay);
        settle.Children.Add(method);
        settle.Children.Add(CreateBarButton(3, "ConfirmSettleCommand", "Confirm", services, "Primary"));
        settle.Children.Add(CreateBarButton(4, "DismissSettleCommand", "Close", services));
        grid.Children.Add(CreateBanner(2, "IsSettling", "BlueBackgroundBrush", settle));

        var leases = new DataGrid
        {
            IsReadOnly = true,
            RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible,
            RowDetailsTemplate = new FuncDataTemplate<LeaseRow>((_, _) => BuildRowDetails())
        };
        Grid.SetRow(leases, 4);
        // The grid and the empty state share row 4 and use opposite HasLeases bindings, so exactly
        // one of them is visible.
        leases[!Visual.IsVisibleProperty] = new Binding("HasLeases");
        leases[!ListColumns.OptionsProperty] = new Binding("Columns");
        leases[!DataGrid.ItemsSourceProperty] = new Binding("Leases");

        var rowBehavior = new DataGridBehavior();
        // Setting Source to the grid makes DataContext.OpenCommand resolve against the grid's data
        // context, not the behavior's own.
        rowBehavior.Bind(DataGridBehavior.RowCommandProperty, new Binding("DataContext.OpenCommand") { Source = leases });
        Interaction.GetBehaviors(leases).Add(rowBehavior);

        // The key is used twice: as the ListColumns key the column chooser works with, and as the
        // localization key for the header.
        leases.Columns.Add(CreateTemplateColumn("Number", 1.3, BuildNumberCell, services));
        leases.Columns.Add(CreateTemplateColumn("Tenant", 2, BuildTenantCell, services, "IsClickAbleElement"));
        leases.Columns.Add(CreateTemplateColumn("Property", 2.2, BuildPropertyCell, services, "IsClickAbleElement"));

        // A plain text column cannot use CreateTemplateColumn, so its key and header are set by
        // hand with the same Period key.
        var period = new DataGridTextColumn
        {
            Width = new DataGridLength(1.8, DataGridLengthUnitType.Star),
            Binding = new Binding("PeriodText")
        };
        ListColumns.SetKey(period, "Period");
        SetLocalized(period, DataGridColumn.HeaderProperty, "Period", services);
        leases.Columns.Add(period);

        leases.Columns.Add(CreateTemplateColumn("MonthlyRent", 1.3, BuildMonthlyRentCell, services));
        leases.Columns.Add(CreateTemplateColumn("Status", 1.8, BuildStatusCell, services));

        // Fixed 44-pixel column. No ListColumns key is set, unlike the other columns.
        var actionsColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(44),
            CellTemplate = new FuncDataTemplate<LeaseRow>((_, _) => BuildActionsCell())
        };
        actionsColumn.CellStyleClasses.Add("IsClickAbleElement");
        actionsColumn.CellStyleClasses.Add("Flush");
        leases.Columns.Add(actionsColumn);

        grid.Children.Add(leases);

        var empty = new EmptyState();
        // The ! prefix negates the bound value, so the empty state shows loading while IsLoaded is
        // false.
        empty[!EmptyState.IsLoadingProperty] = new Binding("!IsLoaded");
        empty[!EmptyState.ErrorProperty] = new Binding("LoadErrorText");
        empty[!EmptyState.RetryCommandProperty] = new Binding("RefreshCommand");
        Grid.SetRow(empty, 4);
        empty[!Visual.IsVisibleProperty] = new Binding("!HasLeases");
        SetLocalized(empty, EmptyState.MessageProperty, "NoLeasesTitle", services);
        SetLocalized(empty, EmptyState.HintProperty, "NoLeasesDescription", services);
        grid.Children.Add(empty);

        var saveError = new SaveErrorBanner();
        // A span of 99 covers every row and column of this 5-row grid, because the grid clamps
        // spans to its size. Being added last also puts the banner on top.
        Grid.SetRowSpan(saveError, 99);
        Grid.SetColumnSpan(saveError, 99);
        grid.Children.Add(saveError);

        return grid;
    }

    /// <summary>
    /// Wraps a control in a rounded, padded, themed Border. It is placed in the given row and
    /// visible only while visiblePath is true.
    /// </summary>
    private static Border CreateBanner(int row, string visiblePath, string backgroundKey, Control child)
    {
        var banner = new Border { Child = child };
        Grid.SetRow(banner, row);
        banner[!Visual.IsVisibleProperty] = new Binding(visiblePath);
        banner.SetValue(Layoutable.MarginProperty, StaticResource("GapDefaultBottom"));
        banner.SetValue(Decorator.PaddingProperty, StaticResource("PaddingControl"));
        banner.SetValue(Border.CornerRadiusProperty, StaticResource("CornerRadiusSurface"));
        // backgroundKey is bound dynamically, so banner colours follow theme changes, while
        // margin, padding and corner radius are fixed at build time.
        banner[!Border.BackgroundProperty] = new DynamicResourceExtension(backgroundKey);
        return banner;
    }

    /// <summary>
    /// Vertically centred Meta-class text in the given grid column. Callers set its text.
    /// </summary>
    private static TextBlock CreateCaption(int column)
    {
        var caption = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(caption, column);
        caption.Classes.Add("Meta");
        return caption;
    }

    private static MinimalDatePicker CreateDatePicker(int column, string datePath)
    {
        var picker = new MinimalDatePicker { Width = 150 };
        Grid.SetColumn(picker, column);
        // Two-way, so picking a date writes datePath on the view model.
        picker[!MinimalDatePicker.SelectedDateProperty] = new Binding(datePath, BindingMode.TwoWay);
        return picker;
    }

    /// <summary>
    /// Builds a localized, command-bound button for a banner. When no classes are passed, params
    /// gives an empty array and no extra classes are added.
    /// </summary>
    private static Button CreateBarButton(int column, string commandPath, string textKey, IServiceProvider services, params string[] classes)
    {
        var button = new Button();
        Grid.SetColumn(button, column);
        button.SetValue(Layoutable.MarginProperty, StaticResource("GapDefaultLeft"));
        button.SetValue(TemplatedControl.PaddingProperty, StaticResource("PaddingSnug"));
        button.SetValue(TemplatedControl.CornerRadiusProperty, StaticResource("CornerRadiusControl"));
        button.Classes.AddRange(classes);
        button[!Button.CommandProperty] = new Binding(commandPath);
        SetLocalized(button, ContentControl.ContentProperty, textKey, services);
        return button;
    }

    /// <summary>
    /// Star-width template column whose cells are built by calling buildCell. Because the template
    /// calls it each time, every cell gets its own control instance.
    /// </summary>
    private static DataGridTemplateColumn CreateTemplateColumn(string key, double starWidth, Func<Control> buildCell, IServiceProvider services, params string[] cellClasses)
    {
        var column = new DataGridTemplateColumn
        {
            Width = new DataGridLength(starWidth, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<LeaseRow>((_, _) => buildCell())
        };
        // Extra cell classes, such as IsClickAbleElement for the tenant and property columns, go
        // on the column's cell style classes.
        column.CellStyleClasses.AddRange(cellClasses);
        ListColumns.SetKey(column, key);
        SetLocalized(column, DataGridColumn.HeaderProperty, key, services);
        return column;
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider services)
    {
        // The localization extension is evaluated with the given service provider. It may return a
        // binding, for example one that follows language changes, or a plain value.
        var value = new LanguageLocalizeExtension(key).ProvideValue(services);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Looks up the key in the application's resources once, at build time. If there is no
    /// application or no such key, it returns UnsetValue, which SetValue treats as leaving the
    /// property unset.
    /// </summary>
    private static object? StaticResource(string key) =>
        Application.Current is { } app && app.TryFindResource(key, out var value)
            ? value
            : AvaloniaProperty.UnsetValue;
}
