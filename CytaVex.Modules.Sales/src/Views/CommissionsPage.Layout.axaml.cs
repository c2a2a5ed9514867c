/*
 * Builds the commissions list page in code rather than loading it from markup. BuildLayout places
 * a list shell and a sliding change-seller panel in one root grid. The shell receives a toolbar
 * with a filter popup and overflow actions, a row of removable filter chips, and page content
 * holding an error banner, a totals card, a read-only data grid, an empty state and pagination.
 * Every control reads data and commands through string-path bindings resolved against the
 * inherited DataContext. Resource reads spacing and similar values once, while brushes come from
 * resource observables. Localize turns translation keys into bindings or values.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Sales.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Sales.Views;

public partial class CommissionsPage : Avalonia.ReactiveUI.ReactiveUserControl<CommissionsViewModel>
{
    /// <summary>
    /// All controls are created here rather than loaded from markup, so the view has no visual tree
    /// until this runs.
    /// </summary>
    private void InitializeComponent()
        => BuildLayout();

    private void BuildLayout()
    {
        // Stretching both ways lets the page fill whatever host it is placed in instead of sizing
        // to its content.
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;

        // The root grid has no row or column definitions, so the shell and the flyout share its
        // single cell and overlap.
        var root = new Grid();
        Content = root;

        var shell = new ListPageShell();
        Localize(shell, ListPageShell.TitleProperty, "Commissions");
        shell.Toolbar = BuildToolbar();
        shell.FilterChips = BuildFilterChips();
        shell.PageContent = BuildPageContent();
        root.Children.Add(shell);

        // Added after the shell so it is drawn on top of it; adding it first would leave the panel
        // hidden beneath the list.
        root.Children.Add(BuildChangeSellerPanel());
    }

    private Control BuildToolbar()
    {
        var toolbar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Resource returns the value found at build time, so this spacing will not follow a later
        // change of the "GapDefault" resource.
        toolbar.SetValue(StackPanel.SpacingProperty, Resource("GapDefault"));

        var filterButton = new FilterButton();
        // ActiveCount, Apply and Reset all come from the view model, so the popup's own editors
        // below only stage values through their bindings.
        filterButton.Bind(FilterButton.ActiveCountProperty, new Binding("ActiveFilterCount"));
        filterButton.Bind(FilterButton.ApplyCommandProperty, new Binding("ApplyFiltersCommand"));
        filterButton.Bind(FilterButton.ResetCommandProperty, new Binding("ResetFiltersCommand"));

        var filters = new StackPanel();
        filters.SetValue(StackPanel.SpacingProperty, Resource("GapComfortable"));

        var sellerPicker = new EntityPicker
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            DisplayMemberPath = "Label"
        };
        Localize(sellerPicker, EntityPicker.WatermarkProperty, "All");
        sellerPicker.Bind(EntityPicker.ItemsSourceProperty, new Binding("SellerOptions"));
        // The picker writes the chosen seller back, so the filter state lives in SellerFilter and
        // not in the control.
        sellerPicker.Bind(EntityPicker.SelectedItemProperty, new Binding("SellerFilter") { Mode = BindingMode.TwoWay });
        filters.Children.Add(CreateField("CommissionSeller", "PopupSectionLabel", sellerPicker));

        var statusBox = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<CommissionStatusOption>((_, _) => BuildStatusOptionItem())
        };
        statusBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatusOptions"));
        statusBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("StatusFilter"));
        filters.Children.Add(CreateField("Status", "PopupSectionLabel", statusBox));

        var fromPicker = new MinimalDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        fromPicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("FromDate") { Mode = BindingMode.TwoWay });
        filters.Children.Add(CreateField("From", "PopupSectionLabel", fromPicker));

        var toPicker = new MinimalDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        toPicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("ToDate") { Mode = BindingMode.TwoWay });
        filters.Children.Add(CreateField("To", "PopupSectionLabel", toPicker));

        // The whole stacked form of four labelled fields becomes the popup body of the filter
        // button.
        filterButton.FilterContent = filters;
        toolbar.Children.Add(filterButton);

        // Spacing is set to zero directly here, unlike the other panels, which take their gaps
        // from resources.
        var actions = new StackPanel { Spacing = 0 };
        actions.Children.Add(CreateToolbarAction("SaveIcon", "ExportCommand", "Export"));
        actions.Children.Add(CreateToolbarAction("RotateIcon", "RefreshCommand", "Refresh"));

        var columnsSection = new ColumnsMenuSection();
        columnsSection.Bind(ColumnsMenuSection.ColumnsProperty, new Binding("Columns"));
        actions.Children.Add(columnsSection);

        // The export, refresh and column entries go into the overflow control instead of sitting
        // directly on the toolbar.
        toolbar.Children.Add(new ToolbarOverflow { Actions = actions });

        return toolbar;
    }

    /// <summary>
    /// Builds one toolbar entry from an icon resource key, a command path on the DataContext and a
    /// localization key for its text.
    /// </summary>
    private Control CreateToolbarAction(string iconKey, string commandPath, string textKey)
    {
        var action = new ToolbarAction();
        action.SetValue(ToolbarAction.IconProperty, Resource(iconKey));
        action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
        Localize(action, ToolbarAction.TextProperty, textKey);
        return action;
    }

    /// <summary>
    /// Wraps any editor under a localized label; labelClass picks the label style,
    /// "PopupSectionLabel" in the filter popup and "Meta" in the change-seller form.
    /// </summary>
    private Control CreateField(string labelKey, string labelClass, Control editor)
    {
        var field = new StackPanel();
        field.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));

        var label = new TextBlock();
        label.Classes.Add(labelClass);
        Localize(label, TextBlock.TextProperty, labelKey);
        field.Children.Add(label);

        field.Children.Add(editor);
        return field;
    }

    /// <summary>
    /// Hides the whole chip row when HasActiveFilters is false; each chip is also individually
    /// hidden by its own flag, so both must be true for a chip to show.
    /// </summary>
    private Control BuildFilterChips()
    {
        var chips = new StackPanel { Orientation = Orientation.Horizontal };
        chips.SetValue(StackPanel.SpacingProperty, Resource("GapDefault"));
        chips.Bind(IsVisibleProperty, new Binding("HasActiveFilters"));

        chips.Children.Add(CreateFilterChip("HasSellerFilter", "SellerFilterLabel", "ClearSellerFilterCommand"));
        chips.Children.Add(CreateFilterChip("HasStatusFilter", "StatusFilterLabel", "ClearStatusFilterCommand"));
        chips.Children.Add(CreateFilterChip("HasPeriodFilter", "PeriodFilterLabel", "ClearPeriodFilterCommand"));

        return chips;
    }

    /// <summary>
    /// A chip shows a bound label and a small clear button; all three arguments are binding paths,
    /// not literal text.
    /// </summary>
    private Control CreateFilterChip(string visibilityPath, string labelPath, string clearCommandPath)
    {
        var chip = new Border();
        chip.Classes.Add("FilterChip");
        chip.Bind(IsVisibleProperty, new Binding(visibilityPath));

        var content = new StackPanel { Orientation = Orientation.Horizontal };
        content.SetValue(StackPanel.SpacingProperty, Resource("GapDefault"));

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding(labelPath));
        content.Children.Add(label);

        var clearButton = new Button { Background = Brushes.Transparent };
        clearButton.Classes.Add("SmallScale");
        clearButton.Classes.Add("NoPadding");
        Localize(clearButton, ToolTip.TipProperty, "ClearFilter");
        clearButton.Bind(Button.CommandProperty, new Binding(clearCommandPath));
        // At a height of 9, the close glyph stays small enough to fit the chip's text line.
        clearButton.Content = CreateCloseIcon(9, "SaturatedBlueBrush");
        content.Children.Add(clearButton);

        chip.Child = content;
        return chip;
    }

    /// <summary>
    /// Draws the shared "CloseIcon" geometry scaled uniformly inside a Viewbox of fixed height, so
    /// the width follows the geometry's aspect ratio.
    /// </summary>
    private Control CreateCloseIcon(double height, string? fillKey)
    {
        var icon = new Path { Stretch = Stretch.Uniform };
        icon.SetValue(Path.DataProperty, Resource("CloseIcon"));
        // With a null fillKey no fill is bound here, so the icon's colour is left to styles, as
        // for the panel close button.
        if (fillKey != null)
            icon.Bind(Shape.FillProperty, icon.GetResourceObservable(fillKey));

        return new Viewbox { Height = height, Child = icon };
    }

    /// <summary>
    /// Rows: 0 error banner, 1 totals card, 2 grid or empty state, 3 pagination; only row 2 is
    /// star-sized and takes the remaining height.
    /// </summary>
    private Control BuildPageContent()
    {
        var content = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") };

        content.Children.Add(BuildErrorBanner());
        content.Children.Add(BuildTotals());
        content.Children.Add(BuildCommissionsGrid());

        var emptyState = new EmptyState();
        // The "!" negates the path, so the empty state shows its loading look while IsLoaded is
        // false.
        emptyState.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
        emptyState.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
        emptyState.Bind(EmptyState.RetryCommandProperty, new Binding("RefreshCommand"));
        Grid.SetRow(emptyState, 2);
        // The grid binds the same flag without negation, so in row 2 exactly one of grid and empty
        // state is visible at a time.
        emptyState.Bind(IsVisibleProperty, new Binding("!HasCommissions"));
        Localize(emptyState, EmptyState.MessageProperty, "NoCommissionsTitle");
        Localize(emptyState, EmptyState.HintProperty, "NoCommissionsDescription");
        content.Children.Add(emptyState);

        var pagination = new PaginationFooter();
        Grid.SetRow(pagination, 3);
        pagination.Bind(IsVisibleProperty, new Binding("HasCommissions"));
        content.Children.Add(pagination);

        var saveErrorBanner = new SaveErrorBanner();
        // Spans larger than the defined rows and columns are clamped by Grid, so 99 makes the
        // banner cover all four rows. Added last, it is drawn above the rest.
        Grid.SetRowSpan(saveErrorBanner, 99);
        Grid.SetColumnSpan(saveErrorBanner, 99);
        content.Children.Add(saveErrorBanner);

        return content;
    }

    /// <summary>
    /// Sits in row 0 and shows only while HasError is true; its message and dismiss command come
    /// from the DataContext.
    /// </summary>
    private Control BuildErrorBanner()
    {
        var banner = new Border();
        Grid.SetRow(banner, 0);
        banner.SetValue(MarginProperty, Resource("GapDefaultBottom"));
        banner.SetValue(Decorator.PaddingProperty, Resource("PaddingControl"));
        banner.SetValue(Border.CornerRadiusProperty, Resource("CornerRadiusSurface"));
        banner.Bind(IsVisibleProperty, new Binding("HasError"));
        // GetResourceObservable keeps the brush bound to the resource, so it updates if the
        // resource changes, unlike values read through Resource.
        banner.Bind(Border.BackgroundProperty, banner.GetResourceObservable("LightRedBrush"));

        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(message, 0);
        message.Classes.Add("Meta");
        message.Bind(TextBlock.ForegroundProperty, message.GetResourceObservable("RedBrush"));
        message.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        layout.Children.Add(message);

        var dismissButton = new Button
        {
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(dismissButton, 1);
        dismissButton.SetValue(TemplatedControl.PaddingProperty, Resource("PaddingTight"));
        dismissButton.Bind(Button.CommandProperty, new Binding("DismissErrorCommand"));
        Localize(dismissButton, ToolTip.TipProperty, "Close");
        dismissButton.Content = CreateCloseIcon(10, "RedBrush");
        layout.Children.Add(dismissButton);

        banner.Child = layout;
        return banner;
    }

    /// <summary>
    /// Three equal star columns hold the provisioned, validated and paid totals, each with its own
    /// brush.
    /// </summary>
    private Control BuildTotals()
    {
        // This margin is a fixed literal rather than a resource, so it does not follow the spacing
        // resources used elsewhere.
        var card = new Border { Margin = new Thickness(0, 4, 0, 8) };
        Grid.SetRow(card, 1);
        card.SetValue(Border.CornerRadiusProperty, Resource("CornerRadiusSurface"));
        card.SetValue(Decorator.PaddingProperty, Resource("PaddingComponent"));
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("AppCardBrush"));
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("CardBorderBrush"));
        card.SetValue(Border.BorderThicknessProperty, Resource("BorderThin"));

        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*") };
        columns.Children.Add(CreateTotal(0, "ProvisionedTotalText", "BrownBrush", "CommissionTotalProvisioned"));
        columns.Children.Add(CreateTotal(1, "ValidatedTotalText", "BlueBrush", "CommissionTotalValidated"));
        columns.Children.Add(CreateTotal(2, "PaidTotalText", "GreenBrush", "CommissionTotalPaid"));

        card.Child = columns;
        return card;
    }

    /// <summary>
    /// Places one total in the given column: a coloured value line bound to valuePath above a
    /// localized caption.
    /// </summary>
    private Control CreateTotal(int column, string valuePath, string brushKey, string labelKey)
    {
        var total = new StackPanel();
        Grid.SetColumn(total, column);
        total.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));

        var value = new TextBlock();
        value.Classes.Add("StatValue");
        value.Bind(TextBlock.ForegroundProperty, value.GetResourceObservable(brushKey));
        // The value is bound through a Run inside the text's inlines. Inlines may still be null on
        // a new TextBlock, so it is created before the run is added.
        var run = new Run();
        run.Bind(Run.TextProperty, new Binding(valuePath));
        (value.Inlines ??= new InlineCollection()).Add(run);
        total.Children.Add(value);

        var label = new TextBlock();
        label.Classes.Add("Meta");
        Localize(label, TextBlock.TextProperty, labelKey);
        total.Children.Add(label);

        return total;
    }

    private Control BuildCommissionsGrid()
    {
        var grid = new DataGrid { IsReadOnly = true };
        Grid.SetRow(grid, 2);
        grid.Bind(IsVisibleProperty, new Binding("HasCommissions"));
        // The grid and the toolbar's ColumnsMenuSection both bind Columns, and each column below
        // gets a key through ListColumns.SetKey.
        grid.Bind(ListColumns.OptionsProperty, new Binding("Columns"));
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding("Commissions"));

        // Star widths share what is left after the fixed 44-pixel actions column. They sum to
        // 12.8, so Property gets 2.2/12.8, about 17%, and Rate gets 1/12.8, about 8%.
        grid.Columns.Add(CreateTemplateColumn("Property", new DataGridLength(2.2, DataGridLengthUnitType.Star), BuildPropertyCell));
        grid.Columns.Add(CreateTextColumn("Client", new DataGridLength(2, DataGridLengthUnitType.Star), "ClientName"));
        grid.Columns.Add(CreateTemplateColumn("CommissionSeller", new DataGridLength(2, DataGridLengthUnitType.Star), BuildSellerCell));
        grid.Columns.Add(CreateTextColumn("CommissionBase", new DataGridLength(1.4, DataGridLengthUnitType.Star), "BaseText"));
        grid.Columns.Add(CreateTextColumn("Rate", new DataGridLength(1, DataGridLengthUnitType.Star), "RateText"));
        grid.Columns.Add(CreateTemplateColumn("Date", new DataGridLength(1.4, DataGridLengthUnitType.Star), BuildDateCell));
        grid.Columns.Add(CreateTemplateColumn("Status", new DataGridLength(1.4, DataGridLengthUnitType.Star), BuildStatusCell));
        grid.Columns.Add(CreateTemplateColumn("Amount", new DataGridLength(1.4, DataGridLengthUnitType.Star), BuildAmountCell));

        // This column gets no key and no header, unlike the columns made by the helpers below.
        var actionsColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(44),
            CellTemplate = new FuncDataTemplate<CommissionRow>((_, _) => BuildActionsCell())
        };
        actionsColumn.CellStyleClasses.Add("IsClickAbleElement");
        actionsColumn.CellStyleClasses.Add("Flush");
        grid.Columns.Add(actionsColumn);

        return grid;
    }

    /// <summary>
    /// The key serves twice, as the ListColumns key and as the localization key for the header.
    /// buildCell runs once per created cell, and each cell binds to its CommissionRow through
    /// DataContext.
    /// </summary>
    private DataGridTemplateColumn CreateTemplateColumn(string key, DataGridLength width, Func<Control> buildCell)
    {
        var column = new DataGridTemplateColumn
        {
            Width = width,
            CellTemplate = new FuncDataTemplate<CommissionRow>((_, _) => buildCell())
        };
        ListColumns.SetKey(column, key);
        Localize(column, DataGridColumn.HeaderProperty, key);
        return column;
    }

    /// <summary>
    /// The key plays the same two roles as in CreateTemplateColumn; the cell text comes from the
    /// given property path on each row.
    /// </summary>
    private DataGridTextColumn CreateTextColumn(string key, DataGridLength width, string path)
    {
        var column = new DataGridTextColumn
        {
            Width = width,
            Binding = new Binding(path)
        };
        ListColumns.SetKey(column, key);
        Localize(column, DataGridColumn.HeaderProperty, key);
        return column;
    }

    /// <summary>
    /// Slides in from the right edge and is open exactly while IsChangeSellerOpen is true; opening
    /// and closing are driven only by that view-model flag.
    /// </summary>
    private Control BuildChangeSellerPanel()
    {
        var flyout = new SlidingFlyoutPanel
        {
            Direction = SlideDirection.Right,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        flyout.Bind(SlidingFlyoutPanel.IsOpenProperty, new Binding("IsChangeSellerOpen"));

        // A fixed 380-pixel width keeps the panel from stretching with the page, which it overlays
        // from the right.
        var surface = new Border { Width = 380 };
        surface.SetValue(Decorator.PaddingProperty, Resource("PaddingComponent"));
        surface.Bind(Border.BackgroundProperty, surface.GetResourceObservable("AppContentBrush"));

        var form = new StackPanel();
        form.SetValue(StackPanel.SpacingProperty, Resource("GapComfortable"));

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(title, 0);
        title.Classes.Add("Title");
        Localize(title, TextBlock.TextProperty, "CommissionChangeSeller");
        header.Children.Add(title);

        var closeButton = new Button();
        closeButton.Classes.Add("PanelClose");
        Grid.SetColumn(closeButton, 1);
        closeButton.Bind(Button.CommandProperty, new Binding("CloseChangeSellerCommand"));
        Localize(closeButton, ToolTip.TipProperty, "Close");
        // Passing null leaves the icon's fill to the "PanelClose" button styling.
        closeButton.Content = CreateCloseIcon(12, null);
        header.Children.Add(closeButton);

        form.Children.Add(header);

        var subtitle = new TextBlock { TextWrapping = TextWrapping.Wrap };
        subtitle.Classes.Add("Meta");
        subtitle.Bind(TextBlock.TextProperty, new Binding("ChangeSellerTitle"));
        form.Children.Add(subtitle);

        var sellerPicker = new EntityPicker
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            DisplayMemberPath = "FullName"
        };
        Localize(sellerPicker, EntityPicker.WatermarkProperty, "SearchHere");
        sellerPicker.Bind(EntityPicker.ItemsSourceProperty, new Binding("Sellers"));
        // Unlike the filter picker, which shows Label from SellerOptions, this one lists Sellers
        // by FullName and writes the pick back to NewSeller.
        sellerPicker.Bind(EntityPicker.SelectedItemProperty, new Binding("NewSeller") { Mode = BindingMode.TwoWay });
        form.Children.Add(CreateField("CommissionSeller", "Meta", sellerPicker));

        var reasonBox = new TextBox
        {
            AcceptsReturn = true,
            Height = 90
        };
        Localize(reasonBox, TextBox.WatermarkProperty, "CommissionSellerChangeReason");
        // Two-way, so the typed reason reaches ChangeSellerReason as the text changes, before Save
        // runs.
        reasonBox.Bind(TextBox.TextProperty, new Binding("ChangeSellerReason") { Mode = BindingMode.TwoWay });
        form.Children.Add(CreateField("CommissionSellerChangeReason", "Meta", reasonBox));

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        buttons.SetValue(StackPanel.SpacingProperty, Resource("GapDefault"));

        var cancelButton = new Button { MinWidth = 90 };
        cancelButton.Classes.Add("Secondary");
        // Cancel shares CloseChangeSellerCommand with the header's close button, so both dismiss
        // the panel the same way.
        cancelButton.Bind(Button.CommandProperty, new Binding("CloseChangeSellerCommand"));
        Localize(cancelButton, ContentControl.ContentProperty, "Cancel");
        buttons.Children.Add(cancelButton);

        var saveButton = new Button { MinWidth = 90 };
        saveButton.Classes.Add("Primary");
        saveButton.Bind(Button.CommandProperty, new Binding("ConfirmChangeSellerCommand"));
        Localize(saveButton, ContentControl.ContentProperty, "Save");
        buttons.Children.Add(saveButton);

        form.Children.Add(buttons);

        surface.Child = form;
        flyout.Content = surface;
        return flyout;
    }

    /// <summary>
    /// Looks the key up from this control through its resource scope and then falls back to the
    /// application. If the control is not yet in a tree, only its own and the application's
    /// resources can be found. A key found in neither yields null.
    /// </summary>
    private object? Resource(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

    /// <summary>
    /// Runs the language markup extension by hand. A returned binding is attached so the text can
    /// follow the active language; any other result is set once as a plain value.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(new ValueTarget(target, property));
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// A minimal service provider for ProvideValue. It answers only requests for
    /// IProvideValueTarget, handing back itself with the target object and property, and returns
    /// null for any other service.
    /// </summary>
    private sealed class ValueTarget : IServiceProvider, IProvideValueTarget
    {
        public ValueTarget(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
