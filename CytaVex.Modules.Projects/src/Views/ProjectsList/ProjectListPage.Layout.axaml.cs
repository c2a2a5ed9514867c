/*
 * Builds the whole project list page in code. The page has a toolbar with a sort toggle and an add
 * button, a sort popup tied to that toggle, two tabs that each hold a read-only project grid, and
 * a footer with an item count and paging controls. BuildLayout creates one NameScope and registers
 * named controls in it as they are made, then attaches and completes it only at the end. Static
 * helpers build the repeated pieces: tab headers, grids, text columns and page buttons.
 * SetLocalized turns resource keys into text through the service provider, and FindStaticResource
 * looks up resources on a host first and then on the application.
 */
using System;
using System.Linq;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using DynamicData;
using cytaVex.apps.MVVM.Behaviors;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Modules.Projects.ViewModels.ProjectsList;
using cytaVex.Modules.Projects.Models;
using ReactiveUI;


namespace cytaVex.Modules.Projects.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    /// <summary>
    /// The serviceProvider is used only to resolve localized header and label text, by way of
    /// SetLocalized. Bindings here that have no Source resolve against the data context this page
    /// inherits.
    /// </summary>
    private void BuildLayout(IServiceProvider serviceProvider)
    {
        // Every named control is registered in this scope while it is built. The scope is attached
        // to the page and closed only after the last registration.
        var nameScope = new NameScope();

        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;
        Name = "AddProjectListWindow";
        // The page registers itself under its own name, so name lookups in this scope can also
        // reach the root control.
        nameScope.Register("AddProjectListWindow", this);
        // The negative horizontal margin stretches the page 20 px past its parent's left and right
        // edges and 2 px past the top and bottom.
        Margin = new Thickness(-20, -2, -20, -2);
        // The converters must be in this control's resources before the FindStaticResource calls
        // below, because those calls search this control first and cast with "as". If a converter
        // were missing, the cast would give a null converter.
        Resources.Add("CurrencyConverter", CreateCurrencyConverter());
        Resources.Add("PermissionConverter", CreatePermissionConverter());
        Resources.Add("EqualityConverter", CreateEqualityConverter());

        // The star row gives all leftover height to the tabs and toolbar. The Auto row is only as
        // tall as the footer needs.
        var rootGrid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("*,Auto"),
            VerticalAlignment = VerticalAlignment.Stretch
        };
        Content = rootGrid;

        // Toolbar with the sort toggle and the add button
        var toolbar = new StackPanel
        {
            Spacing = 12,
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            ZIndex = 100,
            Margin = new Thickness(0, 4, 15, 0)
        };
        // The toolbar shares row 0 with the tab control. ZIndex 100 draws it above the tabs, so
        // with right and top alignment it sits over the right end of the tab strip.
        Grid.SetRow(toolbar, 0);
        toolbar.Styles.Add(new Style(x => x.OfType<ToggleButton>())
        {
            Setters = { new Setter(Visual.OpacityProperty, 1d) }
        });
        // ":checked" is the toggle's pseudo-class. A checked sort toggle fades to half opacity,
        // and an unchecked one returns to 1 through the style above.
        toolbar.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.5) }
        });
        rootGrid.Children.Add(toolbar);

        var sortProjectButton = new ToggleButton
        {
            Name = "SortProjectButton",
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            Width = 100,
            Height = 36,
            CornerRadius = new CornerRadius(8),
            IsChecked = false,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        nameScope.Register("SortProjectButton", sortProjectButton);
        sortProjectButton.Classes.Add("HasNoScale");
        sortProjectButton.Classes.Add("BlackWithBlueToggle");
        toolbar.Children.Add(sortProjectButton);

        var sortContent = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(15, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        sortProjectButton.Content = sortContent;

        // If the "SortIcon" resource is missing or is not a Geometry, the "as" cast leaves Data
        // null and the icon draws nothing, with no exception.
        var sortIcon = new Viewbox
        {
            VerticalAlignment = VerticalAlignment.Center,
            Height = 12,
            Margin = new Thickness(0, 0, 8, 0),
            Child = new Path
            {
                Data = FindStaticResource(this, "SortIcon") as Geometry,
                Stretch = Stretch.Uniform
            }
        };
        Grid.SetColumn(sortIcon, 0);
        sortContent.Children.Add(sortIcon);

        var sortText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 15,
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetColumn(sortText, 1);
        SetLocalized(sortText, TextBlock.TextProperty, "Sort", serviceProvider);
        sortContent.Children.Add(sortText);

        var addProjectButton = new Button
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF)
        };
        addProjectButton.Bind(Button.CommandProperty, new Binding("AddProjectCommand"));
        // A Binding with no path binds to the data context itself. The PermissionConverter
        // therefore receives the view model plus the permission name string, and its result
        // decides whether the add button shows.
        addProjectButton.Bind(Visual.IsVisibleProperty, new Binding
        {
            Converter = FindStaticResource(this, "PermissionConverter") as IValueConverter,
            ConverterParameter = "Permissions.Projects.Create"
        });
        addProjectButton.Content = new Border
        {
            Height = 32,
            Width = 32,
            CornerRadius = new CornerRadius(100),
            Background = FindStaticResource(this, "BlueBrush") as IBrush,
            Child = new Viewbox
            {
                Height = 14,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = new Path
                {
                    Data = FindStaticResource(this, "AddIcon") as Geometry,
                    Stretch = Stretch.Uniform,
                    Fill = new ImmutableSolidColorBrush(0xFFFFFFFF)
                }
            }
        };
        toolbar.Children.Add(addProjectButton);

        // Sort popup opened by the sort toggle
        var sortProjectPopup = new SortProjectPopup
        {
            Placement = PlacementMode.BottomEdgeAlignedRight,
            PlacementTarget = sortProjectButton,
            IsLightDismissEnabled = true
        };
        // Source = this makes the path read the page's own DataContext and then its SortProjectVm.
        // That sub-view-model becomes the popup's data context.
        sortProjectPopup.Bind(StyledElement.DataContextProperty, new Binding("DataContext.SortProjectVm") { Source = this });
        // With a TwoWay binding, checking the toggle opens the popup. A light-dismiss click closes
        // it and writes false back to IsChecked, which unchecks the toggle and restores its
        // opacity.
        sortProjectPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = sortProjectButton,
            Mode = BindingMode.TwoWay
        });
        rootGrid.Children.Add(sortProjectPopup);

        // Tabs with running and draft projects
        var projectTabs = new TabControl
        {
            VerticalAlignment = VerticalAlignment.Stretch
        };
        // Row 0 is shared with the toolbar, which is drawn on top because of its ZIndex.
        Grid.SetRow(projectTabs, 0);
        projectTabs.Classes.Add("ContentHasNoMargin");
        projectTabs.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("SelectedTabIndex"));
        rootGrid.Children.Add(projectTabs);

        var runningTab = new TabItem
        {
            Header = CreateTabHeader(this, "RunningProject", "RunningProjects", serviceProvider)
        };
        runningTab.Classes.Add("FirstTab");
        // The order of items sets the tab indices: running is index 0 and draft is index 1. The
        // SelectedTabIndex binding follows this order.
        projectTabs.Items.Add(runningTab);

        // The running grid lists ProjectsList and passes its selection to SelectedProject through
        // the behavior that CreateProjectsGrid attaches.
        var runningProjectsGrid = CreateProjectsGrid(nameScope, "runningProjectsGrid", "ProjectsList", "SelectedProject");
        runningTab.Content = runningProjectsGrid;
        // Star widths split the width among star columns in proportion. Name (2.5), Address (2),
        // NumberOfBlocs (2), Total (1.5) and Progress (2) add up to 10, so Name gets 2.5/10 of
        // that share.
        runningProjectsGrid.Columns.Add(CreateTextColumn(new Binding("Name"), "Name", 2.5, serviceProvider));
        runningProjectsGrid.Columns.Add(CreateTextColumn(new Binding("Address"), "Address", 2, serviceProvider));
        runningProjectsGrid.Columns.Add(CreateTextColumn(new Binding("BlocksQty"), "NumberOfBlocs", 2, serviceProvider));

        // FuncDataTemplate ignores its arguments and builds a new control for each realized cell,
        // so whatever BuildTotalCell returns must get its data through bindings to the row item.
        var totalColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(1.5, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildTotalCell())
        };
        SetLocalized(totalColumn, DataGridColumn.HeaderProperty, "Total", serviceProvider);
        runningProjectsGrid.Columns.Add(totalColumn);

        var statusColumn = new DataGridTemplateColumn
        {
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildStatusCell())
        };
        SetLocalized(statusColumn, DataGridColumn.HeaderProperty, "Status", serviceProvider);
        runningProjectsGrid.Columns.Add(statusColumn);

        var progressColumn = new DataGridTemplateColumn
        {
            Width = new DataGridLength(2, DataGridLengthUnitType.Star),
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildProgressCell())
        };
        SetLocalized(progressColumn, DataGridColumn.HeaderProperty, "Progress", serviceProvider);
        runningProjectsGrid.Columns.Add(progressColumn);

        var runningActionsColumn = new DataGridTemplateColumn
        {
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildProjectActionsCell())
        };
        runningActionsColumn.CellStyleClasses.Add("IsClickAbleElement");
        // The actions column uses the same permission-converter pattern as the add button, but
        // checks the update permission instead of create.
        runningActionsColumn.Bind(DataGridColumn.IsVisibleProperty, new Binding
        {
            Converter = FindStaticResource(this, "PermissionConverter") as IValueConverter,
            ConverterParameter = "Permissions.Projects.Update"
        });
        runningProjectsGrid.Columns.Add(runningActionsColumn);

        var draftTab = new TabItem
        {
            Header = CreateTabHeader(this, "BookmarkIcon", "DraftProjects", serviceProvider)
        };
        draftTab.Classes.Add("LastTab");
        projectTabs.Items.Add(draftTab);

        // The draft grid is built like the running grid but reads DraftProjectsList and writes
        // SelectedDraftProject, so the two tabs keep separate selections.
        var draftProjectsGrid = CreateProjectsGrid(nameScope, "draftProjectsGrid", "DraftProjectsList", "SelectedDraftProject");
        draftTab.Content = draftProjectsGrid;
        // The draft widths are 5, 5, 5, 5 and 3.5, which add up to 23.5. Each of the first four
        // columns gets 5/23.5 of the star width, and Progress gets 3.5/23.5.
        draftProjectsGrid.Columns.Add(CreateTextColumn(new Binding("Name"), "Name", 5, serviceProvider));
        draftProjectsGrid.Columns.Add(CreateTextColumn(new Binding("Address"), "Address", 5, serviceProvider));
        draftProjectsGrid.Columns.Add(CreateTextColumn(new Binding("BlocksQty"), "NumberOfBlocs", 5, serviceProvider));
        // The CurrencyConverter formats TotalCost first, and StringFormat then wraps that output.
        // For example, a converter result of X is displayed as "X DA".
        draftProjectsGrid.Columns.Add(CreateTextColumn(new Binding("TotalCost")
        {
            Converter = FindStaticResource(this, "CurrencyConverter") as IValueConverter,
            StringFormat = "{0} DA"
        }, "TotalCost", 5, serviceProvider));
        // In this tab, Progress is a plain text column. The running tab draws progress with its
        // own cell template.
        draftProjectsGrid.Columns.Add(CreateTextColumn(new Binding("Progress"), "Progress", 3.5, serviceProvider));

        var draftPrimaryActionColumn = new DataGridTemplateColumn
        {
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildDraftPrimaryActionCell())
        };
        draftPrimaryActionColumn.CellStyleClasses.Add("IsClickAbleElement");
        draftProjectsGrid.Columns.Add(draftPrimaryActionColumn);

        var draftSecondaryActionColumn = new DataGridTemplateColumn
        {
            CellTemplate = new FuncDataTemplate<object>((_, _) => BuildDraftSecondaryActionCell())
        };
        draftSecondaryActionColumn.CellStyleClasses.Add("IsClickAbleElement");
        draftProjectsGrid.Columns.Add(draftSecondaryActionColumn);

        // Footer with the item count and paging
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(6, 0, 6, 0)
        };
        // The footer sits in the Auto row below the tabs. Its star column holds the item count,
        // and its Auto column holds the pager.
        Grid.SetRow(footer, 1);
        rootGrid.Children.Add(footer);

        var totalItemsText = new TextBlock
        {
            Margin = new Thickness(25, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = 14,
            FontWeight = FontWeight.Normal
        };
        Grid.SetColumn(totalItemsText, 0);
        totalItemsText.Bind(TextBlock.TextProperty, new Binding("TotalItems") { Mode = BindingMode.TwoWay });
        footer.Children.Add(totalItemsText);

        var pager = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        Grid.SetColumn(pager, 1);
        footer.Children.Add(pager);

        // The pager runs left to right: a previous button, the pagination text, then a next
        // button.
        pager.Children.Add(CreatePageButton(this, "PreviousPageCommand", "PointLeftIcon"));

        var paginationText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.Medium,
            Opacity = 0.85,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 6, 0)
        };
        paginationText.Bind(TextBlock.TextProperty, new Binding("PaginationText"));
        pager.Children.Add(paginationText);

        pager.Children.Add(CreatePageButton(this, "NextPageCommand", "PointRightIcon"));

        // The scope is attached to the page and then completed. After Complete, the scope accepts
        // no more registrations, so every named control has to be registered above this point.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The tab header places the icon in an Auto column and the localized label in the remaining
    /// space. Icons are looked up through the given resource host.
    /// </summary>
    private static Grid CreateTabHeader(IResourceHost resources, string iconKey, string textKey, IServiceProvider serviceProvider)
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        var icon = new Viewbox
        {
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Width = 15,
            Child = new Path
            {
                Data = FindStaticResource(resources, iconKey) as Geometry,
                Stretch = Stretch.Uniform
            }
        };
        Grid.SetColumn(icon, 0);
        header.Children.Add(icon);

        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(text, 1);
        SetLocalized(text, TextBlock.TextProperty, textKey, serviceProvider);
        header.Children.Add(text);

        return header;
    }

    /// <summary>
    /// The grid is read-only, and horizontal scrolling is turned off so its star columns share the
    /// visible width instead of overflowing it. ItemsSource binds to itemsPath on the inherited
    /// data context.
    /// </summary>
    private static DataGrid CreateProjectsGrid(INameScope nameScope, string name, string itemsPath, string selectedItemPath)
    {
        var grid = new DataGrid
        {
            IsReadOnly = true,
            Margin = new Thickness(0, 20, 0, 0),
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Name = name
        };
        grid.Bind(DataGrid.ItemsSourceProperty, new Binding(itemsPath));
        // Registering under the given name lets each grid be found by name in the page scope. Each
        // name can be registered only once in that scope.
        nameScope.Register(name, grid);

        // The DataGridBehavior's SelectedItem is bound to the view model path, so selection
        // reaches the view model through the behavior rather than through a direct binding on the
        // grid.
        var behavior = new DataGridBehavior();
        behavior.Bind(DataGridBehavior.SelectedItemProperty, new Binding(selectedItemPath));
        Interaction.GetBehaviors(grid).Add(behavior);

        return grid;
    }

    /// <summary>
    /// The header text comes from headerKey through SetLocalized, and the width is in star units
    /// relative to the grid's other star columns.
    /// </summary>
    private static DataGridTextColumn CreateTextColumn(IBinding binding, string headerKey, double starWidth, IServiceProvider serviceProvider)
    {
        var column = new DataGridTextColumn
        {
            Binding = binding,
            Width = new DataGridLength(starWidth, DataGridLengthUnitType.Star)
        };
        SetLocalized(column, DataGridColumn.HeaderProperty, headerKey, serviceProvider);
        return column;
    }

    /// <summary>
    /// The page button runs the command at commandPath and has its IsEnabled bound to CurrentPage.
    /// Its icon is a 30 px circle with a thin light grey border.
    /// </summary>
    private static Button CreatePageButton(IResourceHost resources, string commandPath, string iconKey)
    {
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            VerticalAlignment = VerticalAlignment.Center
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        button.Bind(Button.IsEnabledProperty, new Binding("CurrentPage"));
        button.Content = new Border
        {
            Height = 30,
            Width = 30,
            CornerRadius = new CornerRadius(100),
            BorderThickness = new Thickness(1),
            BorderBrush = new ImmutableSolidColorBrush(0xFFE0E0E0),
            Child = new Viewbox
            {
                Height = 12,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = new Path
                {
                    Data = FindStaticResource(resources, iconKey) as Geometry,
                    Stretch = Stretch.Uniform,
                    Fill = new ImmutableSolidColorBrush(0xFF000000),
                    Opacity = 0.8
                }
            }
        };
        return button;
    }

    /// <summary>
    /// The localize extension may return a binding or a plain value. A binding is attached so the
    /// property keeps following its source. Any other value is set once, and a later change to the
    /// source would not update it.
    /// </summary>
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    /// <summary>
    /// The application fallback covers resources the host's own lookup cannot reach, for example
    /// while the page is not yet attached to a tree. The method returns null when neither lookup
    /// finds the key, and callers then get null from their "as" casts.
    /// </summary>
    private static object? FindStaticResource(IResourceHost host, string key)
    {
        if (host.TryFindResource(key, out var value))
        {
            return value;
        }

        if (Application.Current != null && Application.Current.TryGetResource(key, null, out value))
        {
            return value;
        }

        return null;
    }
}
