/*
 * Builds the cashier tab's whole visual tree in code after the XAML part loads, and replaces the
 * control's Content with a four-row grid. The rows are a summary of four amount cards, a toolbar
 * with action buttons and sort/filter popups, the transaction DataGrid, and a paging footer. Every
 * builder reads brushes, geometries and converters through Resource and Converter, and binds
 * against the DataContext the control inherits. The toolbar's toggle buttons register themselves
 * in a NameScope, which BuildLayout attaches to the control and completes only after all four rows
 * exist.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using cytaVex.apps.MVVM.Behaviors;
using cytaVex.apps.MVVM.Extensions;
using Path = Avalonia.Controls.Shapes.Path;

namespace cytaVex.Modules.Cashier.Views.Tabs;

public partial class TransactionManagementTab : UserControl
{
    public TransactionManagementTab()
    {
        // InitializeComponent runs first so that whatever the XAML part declares is in place
        // before BuildLayout does its resource lookups and overwrites Content.
        InitializeComponent();
        BuildLayout();
    }

    private void BuildLayout()
    {
        // Called before any builder below runs, so lookups made through Resource or Converter
        // during construction can see anything it sets up.
        AddConverterResources();

        // One scope is shared by the whole build: CreateToolbarRow registers each toggle button in
        // it by name.
        var nameScope = new NameScope();

        // Row heights Auto,Auto,*,Auto let the summary, toolbar and footer take their natural
        // height while the DataGrid in row 2 fills whatever height is left.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 22, 0, 0)
        };
        Content = root;

        // Each builder sets its own Grid.Row, so the order of these Add calls does not decide
        // placement.
        root.Children.Add(CreateSummaryRow());
        root.Children.Add(CreateToolbarRow(nameScope));
        root.Children.Add(CreateCashierGrid());
        root.Children.Add(CreateFooterRow());

        // The scope is attached and completed only after every builder has run, so all toggle
        // registrations are in it before Complete freezes it.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Lookup goes through Avalonia's FindResource from this control; callers cast with 'as', so a
    /// missing or wrongly typed resource becomes null instead of throwing.
    /// </summary>
    private object? Resource(string key) => this.FindResource(key);

    private IValueConverter? Converter(string key) => Resource(key) as IValueConverter;

    /// <summary>
    /// The markup extension is invoked directly with a null service provider. If it returns a
    /// binding, the property is bound and follows it; any other value is set once as a fixed value.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Four equal star columns hold one card each. The outer cards keep a 0 margin on their outside
    /// edge, and every inner edge gets 12, so adjacent cards are 24 apart while the outer cards
    /// line up with the row's own 18 margin.
    /// </summary>
    private Grid CreateSummaryRow()
    {
        var summary = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 88,
            Margin = new Thickness(18, 0, 18, 22),
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*")
        };
        Grid.SetRow(summary, 0);

        var balanceTitle = CreateCardTitle("OverallBalance");
        // The plain titles are forced to left text alignment; the two middle cards instead get a
        // title grid that also holds a period selector.
        balanceTitle.TextAlignment = TextAlignment.Left;
        summary.Children.Add(CreateCard(0, new Thickness(0, 0, 12, 0), balanceTitle, "OverallBalanceAmount"));

        summary.Children.Add(CreateCard(1, new Thickness(12, 0, 12, 0),
            CreatePeriodTitle("InMoney", "SelectedInMoneyViewModeIndex"), "InMoneyAmount"));

        summary.Children.Add(CreateCard(2, new Thickness(12, 0, 12, 0),
            CreatePeriodTitle("OutMoney", "SelectedOutMoneyViewModeIndex"), "OutMoneyAmount"));

        var debtTitle = CreateCardTitle("DebtMoney");
        debtTitle.TextAlignment = TextAlignment.Left;
        summary.Children.Add(CreateCard(3, new Thickness(12, 0, 0, 0), debtTitle, "DebtMoneyAmount"));

        return summary;
    }

    /// <summary>
    /// Lays out the given title control above an amount in a bordered rounded card. It then places
    /// the card in the given column of the summary grid, which is the caller's parent.
    /// </summary>
    private Border CreateCard(int column, Thickness margin, Control title, string amountPath)
    {
        var content = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("Auto,*"),
            Margin = new Thickness(22, 15, 22, 15)
        };

        Grid.SetRow(title, 0);
        content.Children.Add(title);

        var amount = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Resource("BlackVeryCloseToBlueBrush") as IBrush,
            FontWeight = FontWeight.Bold,
            FontSize = 18
        };
        Grid.SetRow(amount, 1);
        // The amount path is resolved against the inherited DataContext and shown through the
        // CurrencyConverter resource; if that lookup fails, Converter is null and the raw value is
        // shown.
        amount.Bind(TextBlock.TextProperty, new Binding(amountPath) { Converter = Converter("CurrencyConverter") });
        content.Children.Add(amount);

        var card = new Border
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = margin,
            CornerRadius = new CornerRadius(15),
            BorderThickness = new Thickness(1),
            BorderBrush = Resource("DefaultBorderBrush") as IBrush,
            Child = content
        };
        Grid.SetColumn(card, column);
        return card;
    }

    /// <summary>
    /// Shared by the plain card titles and the period headers, so every card title has the same
    /// gray 14-size text and localized content.
    /// </summary>
    private TextBlock CreateCardTitle(string key)
    {
        var title = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Foreground = Resource("GrayForegroundBrush") as IBrush,
            FontSize = 14
        };
        Localize(title, TextBlock.TextProperty, key);
        return title;
    }

    /// <summary>
    /// Puts the localized title in a star column and a fixed 76-wide period ComboBox in an Auto
    /// column to its right.
    /// </summary>
    private Grid CreatePeriodTitle(string key, string selectedIndexPath)
    {
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var title = CreateCardTitle(key);
        Grid.SetColumn(title, 0);
        header.Children.Add(title);

        var period = new ComboBox
        {
            Height = 24,
            MinHeight = 24,
            Width = 76,
            FontSize = 11,
            FontWeight = FontWeight.Medium,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Foreground = Resource("BlackVeryCloseToBlueBrush") as IBrush
        };
        Grid.SetColumn(period, 1);
        // The bound index is read against the item order added below. For example, index 0 selects
        // Day and index 2 selects Month, so that order and the view model's indices must stay in
        // step.
        period.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding(selectedIndexPath));

        foreach (var periodKey in new[] { "Day", "Week", "Month", "Year" })
        {
            var item = new ComboBoxItem();
            Localize(item, ContentControl.ContentProperty, periodKey);
            period.Items.Add(item);
        }

        header.Children.Add(period);
        return header;
    }

    /// <summary>
    /// Puts the localized heading in the star column and a right-hand strip of two command buttons
    /// and two toggle buttons. It also adds the popups that those toggles open.
    /// </summary>
    private Grid CreateToolbarRow(NameScope nameScope)
    {
        var toolbar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(20, 0, 20, 15)
        };
        Grid.SetRow(toolbar, 1);

        var title = new TextBlock
        {
            FontSize = 23,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(title, 0);
        Localize(title, TextBlock.TextProperty, "Cashier");
        toolbar.Children.Add(title);

        var actions = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 11,
            Orientation = Orientation.Horizontal
        };
        Grid.SetColumn(actions, 1);

        actions.Children.Add(CreateActionButton("AddNewCashierCommand", "Encaisser", "Encashier", "BlueBrush", "AddIcon"));
        actions.Children.Add(CreateActionButton("AddNewCashierDeCommand", "Decaisser", "Decashier", "RedBrush", "MinusIcon"));

        // The toggles are built before the popups because each popup binds to its toggle's
        // IsChecked and uses it as its placement target.
        var sortButton = CreateToggleButton(nameScope, "SortCashierButton", "SortIcon", "Sort");
        actions.Children.Add(sortButton);

        var filterButton = CreateToggleButton(nameScope, "FilterCashierButton", "FilterIcon", "Filter");
        actions.Children.Add(filterButton);

        toolbar.Children.Add(actions);

        var sortPopup = new SortCashierPopup();
        // Source = this makes the path start from this control's own DataContext, so the popup
        // gets the SortCashierVm object rather than inheriting the tab's context unchanged.
        sortPopup.Bind(StyledElement.DataContextProperty, new Binding("DataContext.SortCashierVm") { Source = this });
        // The two-way binding couples the toggle and the popup: checking the toggle opens it, and
        // a light-dismiss close writes false back, which unchecks the toggle.
        sortPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = sortButton, Mode = BindingMode.TwoWay });
        // BottomEdgeAlignedRight opens the popup below the toggle with their right edges aligned,
        // which keeps it inside the window's right side where the toolbar ends.
        sortPopup.Placement = PlacementMode.BottomEdgeAlignedRight;
        sortPopup.PlacementTarget = sortButton;
        sortPopup.IsLightDismissEnabled = true;
        // The popup is added to the toolbar so it joins the logical tree; its content appears in
        // an overlay, not in the toolbar's cells.
        toolbar.Children.Add(sortPopup);

        var filterPopup = new FilterCashierPopup();
        // The filter popup is wired exactly like the sort popup, but against FilterCashierVm and
        // the filter toggle.
        filterPopup.Bind(StyledElement.DataContextProperty, new Binding("DataContext.FilterCashierVm") { Source = this });
        filterPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = filterButton, Mode = BindingMode.TwoWay });
        filterPopup.Placement = PlacementMode.BottomEdgeAlignedRight;
        filterPopup.PlacementTarget = filterButton;
        filterPopup.IsLightDismissEnabled = true;
        toolbar.Children.Add(filterPopup);

        return toolbar;
    }

    /// <summary>
    /// Draws the icon geometry in white inside a 32-pixel circle filled with the brush named by
    /// backgroundKey. The button stays transparent, so only the circle shows.
    /// </summary>
    private Button CreateActionButton(string commandPath, string tipKey, string tag, string backgroundKey, string iconKey)
    {
        var icon = new Path
        {
            Data = Resource(iconKey) as Geometry,
            Stretch = Stretch.Uniform,
            Fill = Brushes.White
        };

        var button = new Button
        {
            Tag = tag,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent,
            Content = new Border
            {
                Height = 32,
                Width = 32,
                CornerRadius = new CornerRadius(100),
                Background = Resource(backgroundKey) as IBrush,
                Child = new Viewbox
                {
                    Width = 14,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Child = icon
                }
            }
        };

        button.Bind(Button.CommandProperty, new Binding(commandPath));
        Localize(button, ToolTip.TipProperty, tipKey);
        // The binding has no path, so the converter receives the DataContext itself. Both action
        // buttons pass the same Create permission and therefore show or hide together.
        button.Bind(Visual.IsVisibleProperty, new Binding
        {
            Converter = Converter("PermissionConverter"),
            ConverterParameter = "Permissions.Cashier.Create"
        });

        return button;
    }

    /// <summary>
    /// Builds a fixed 100x36 toggle with an icon in an Auto column and localized text beside it in
    /// the star column. It then registers the toggle in the shared scope under the given name.
    /// </summary>
    private ToggleButton CreateToggleButton(NameScope nameScope, string name, string iconKey, string textKey)
    {
        var icon = new Viewbox
        {
            VerticalAlignment = VerticalAlignment.Center,
            Height = 12,
            Margin = new Thickness(0, 0, 8, 0),
            Child = new Path
            {
                Data = Resource(iconKey) as Geometry,
                Stretch = Stretch.Uniform
            }
        };
        Grid.SetColumn(icon, 0);

        var text = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 15,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetColumn(text, 1);
        Localize(text, TextBlock.TextProperty, textKey);

        var content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(15, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        content.Children.Add(icon);
        content.Children.Add(text);

        var toggle = new ToggleButton
        {
            Name = name,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Width = 100,
            Height = 36,
            CornerRadius = new CornerRadius(8),
            IsChecked = false,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Content = content
        };
        // These style classes are hooks for selectors elsewhere; this code only adds them.
        toggle.Classes.Add("HasNoScale");
        toggle.Classes.Add("BlackWithBlueToggle");
        // Registering a name twice in one scope is not expected here: the two callers pass
        // different names.
        nameScope.Register(name, toggle);

        return toggle;
    }

    /// <summary>
    /// Builds a read-only DataGrid over CashierList. Selection is mirrored to SelectedCashier
    /// through a behavior, and every row uses a custom template.
    /// </summary>
    private DataGrid CreateCashierGrid()
    {
        var cashierGrid = new DataGrid
        {
            Margin = new Thickness(0, 10, 0, 15),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            IsReadOnly = true,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetRow(cashierGrid, 2);
        cashierGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("CashierList"));

        var selectionBehavior = new DataGridBehavior();
        selectionBehavior.Bind(DataGridBehavior.SelectedItemProperty, new Binding("SelectedCashier"));
        Interaction.GetBehaviors(cashierGrid).Add(selectionBehavior);

        // The style applies to every DataGridRow in this grid and swaps the row's control template
        // for the one CreateCashierRowTemplate returns.
        cashierGrid.Styles.Add(new Style(x => x.OfType<DataGridRow>())
        {
            Setters = { new Setter(TemplatedControl.TemplateProperty, CreateCashierRowTemplate()) }
        });

        // Star widths are 3, 2, 2, 1.5 and 1.5, which sum to 10. With 1000 pixels left for them,
        // Amount gets 300, Date and Type 200 each, and Form and Entite 150 each.
        cashierGrid.Columns.Add(CreateTextColumn("Amount", 3,
            new Binding("Amount") { Converter = Converter("CurrencyConverter") }));

        cashierGrid.Columns.Add(CreateTextColumn("Date", 2,
            new Binding("Date") { Converter = Converter("DateTimeConverter") }));

        var typeColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(2, DataGridLengthUnitType.Star),
            CellTemplate = CreateTypeCellTemplate()
        };
        Localize(typeColumn, DataGridColumn.HeaderProperty, "Type");
        cashierGrid.Columns.Add(typeColumn);

        cashierGrid.Columns.Add(CreateTextColumn("Form", 1.5, new Binding("CashierType")));

        cashierGrid.Columns.Add(CreateTextColumn("Entite", 1.5, new Binding("EntityType")));

        var actionColumn = new DataGridTemplateColumn();
        // The action cells carry the IsClickAbleElement style class. The whole column is shown
        // only when the PermissionConverter allows the Update permission.
        actionColumn.CellStyleClasses.Add("IsClickAbleElement");
        actionColumn.Bind(DataGridColumn.IsVisibleProperty, new Binding
        {
            Converter = Converter("PermissionConverter"),
            ConverterParameter = "Permissions.Cashier.Update"
        });
        actionColumn.CellTemplate = CreateActionCellTemplate();
        cashierGrid.Columns.Add(actionColumn);

        return cashierGrid;
    }

    /// <summary>
    /// Builds a star-sized text column whose header is localized from headerKey and whose cell text
    /// comes from the given binding, including any converter on it.
    /// </summary>
    private static DataGridTextColumn CreateTextColumn(string headerKey, double starWidth, Binding binding)
    {
        var column = new DataGridTextColumn
        {
            Width = new DataGridLength(starWidth, DataGridLengthUnitType.Star)
        };
        Localize(column, DataGridColumn.HeaderProperty, headerKey);
        column.Binding = binding;
        return column;
    }

    /// <summary>
    /// Splits the bottom row into an item count on the left and a pager on the right. The pager
    /// holds the previous button, the pagination text and the next button, in that order.
    /// </summary>
    private Grid CreateFooterRow()
    {
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(6, 0, 6, 0)
        };
        Grid.SetRow(footer, 3);

        var totalItems = new TextBlock
        {
            Margin = new Thickness(25, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = 14,
            FontWeight = FontWeight.Normal
        };
        Grid.SetColumn(totalItems, 0);
        totalItems.Bind(TextBlock.TextProperty, new Binding("TotalItems") { Mode = BindingMode.TwoWay });
        footer.Children.Add(totalItems);

        var pager = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        Grid.SetColumn(pager, 1);

        pager.Children.Add(CreatePageButton("PreviousPageCommand", "PointLeftIcon"));

        var pagination = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.Medium,
            Opacity = 0.85,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 6, 0)
        };
        pagination.Bind(TextBlock.TextProperty, new Binding("PaginationText"));
        pager.Children.Add(pagination);

        pager.Children.Add(CreatePageButton("NextPageCommand", "PointRightIcon"));

        footer.Children.Add(pager);
        return footer;
    }

    private Button CreatePageButton(string commandPath, string iconKey)
    {
        // The 30-pixel circle's border uses a fixed color literal instead of a theme resource, so
        // it does not change with resource lookups.
        var button = new Button
        {
            Background = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Center,
            Content = new Border
            {
                Height = 30,
                Width = 30,
                CornerRadius = new CornerRadius(100),
                BorderThickness = new Thickness(1),
                BorderBrush = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFE0E0E0)),
                Child = new Viewbox
                {
                    Height = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Child = new Path
                    {
                        Data = Resource(iconKey) as Geometry,
                        Stretch = Stretch.Uniform,
                        Fill = Brushes.Black,
                        Opacity = 0.8
                    }
                }
            }
        };

        // The command path is resolved on the inherited DataContext, so the same builder serves
        // both the previous and the next button.
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        button.Bind(InputElement.IsEnabledProperty, new Binding("CurrentPage"));

        return button;
    }
}
