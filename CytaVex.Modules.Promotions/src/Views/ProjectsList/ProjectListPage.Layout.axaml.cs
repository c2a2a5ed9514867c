/*
 * Builds the project list page's whole visual tree in code: a page shell with a subtitle row of
 * tab segments and a view toggle, a toolbar, one content panel per tab and a pagination footer.
 * Each tab-dependent piece binds IsVisible to the view model's SelectedTabIndex through
 * TabBinding, so changing tabs only shows and hides panels that were built once. Named controls
 * are registered in a single NameScope, which is attached and completed after every builder has
 * run. The "#ProjectsListCard" binding in the subtitle depends on that. Resources come from
 * FindStaticResource and texts from SetLocalized.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.ProjectsList;

namespace CytaVex.Modules.Promotions.Views.ProjectsList;

public partial class ProjectListPage : ReactiveUserControl<ProjectListViewModel>
{
    /// <summary>
    /// Sets up the control itself, then fills the shell from the builder methods. The name scope is
    /// attached and completed last, so every Register call made inside the builders comes before
    /// Complete.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;
        Name = "AddProjectListWindow";
        nameScope.Register("AddProjectListWindow", this);
        Resources.Add("ProjectImageConverter", BuildProjectImageConverter());

        var shell = new ListPageShell();
        Content = shell;
        SetLocalized(shell, ListPageShell.TitleProperty, "Projects");
        shell.Subtitle = BuildSubtitle(nameScope);
        shell.Toolbar = BuildToolbar();
        shell.PageContent = BuildPageContent(nameScope);

        var footer = new PaginationFooter();
        footer.Bind(Visual.IsVisibleProperty, TabBinding("0"));
        shell.Footer = footer;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Spacing and margin are resolved once here through FindStaticResource, so they do not follow
    /// later resource changes. The segment styles below use DynamicResourceExtension for their
    /// colours and paddings.
    /// </summary>
    private Control BuildSubtitle(NameScope nameScope)
    {
        var subtitle = new StackPanel { Orientation = Orientation.Horizontal };
        subtitle.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapComfortable"));
        subtitle.SetValue(Layoutable.MarginProperty, FindStaticResource("GapTightTop"));

        var segments = new StackPanel { Orientation = Orientation.Horizontal };
        segments.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapTight"));
        // Scoped to the segments panel, this style turns every RadioButton with class "Segment"
        // into a flat 30-pixel pill with a transparent background and a hand cursor. Each instance
        // gets its own template from BuildSegmentTemplate.
        segments.Styles.Add(new Style(x => x.OfType<RadioButton>().Class("Segment"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 30d),
                new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension("GapComfortableX")),
                new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("CornerRadiusControl")),
                new Setter(TemplatedControl.FontSizeProperty, 13d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.Medium),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("GrayForegroundBrush")),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<RadioButton>((_, scope) => BuildSegmentTemplate(scope)))
            }
        });
        // The hover and checked backgrounds are set on the template's Border named "PART_Root",
        // not on the button. These selectors match only if the template gives that Border this
        // name.
        segments.Styles.Add(new Style(x => x.OfType<RadioButton>().Class("Segment").Class(":pointerover").Template().OfType<Border>().Name("PART_Root"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SidebarHoverBrush")) }
        });
        // A checked segment changes only its text colour here. Its background comes from the next
        // style.
        segments.Styles.Add(new Style(x => x.OfType<RadioButton>().Class("Segment").Class(":checked"))
        {
            Setters = { new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("BlackCloseToBlueBrush")) }
        });
        segments.Styles.Add(new Style(x => x.OfType<RadioButton>().Class("Segment").Class(":checked").Template().OfType<Border>().Name("PART_Root"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("AppSidebarActiveBrush")) }
        });

        // The strings "0", "1" and "2" are both the SelectTabCommand parameter and the value
        // TabBinding compares with. They must match the indices used by the tab panels, the
        // toolbar and the footer.
        segments.Children.Add(CreateSegment("0", "RunningProjects"));
        segments.Children.Add(CreateSegment("1", "DraftProjects"));
        segments.Children.Add(CreateSegment("2", "AdvancedSearch"));
        subtitle.Children.Add(segments);

        var viewToggle = new ListViewToggle { VerticalAlignment = VerticalAlignment.Center };
        // Only the running tab has a card view, so the toggle is hidden on the other tabs.
        viewToggle.Bind(Visual.IsVisibleProperty, TabBinding("0"));
        // The "#" path is resolved in the name scope given here, held through a weak reference, to
        // the card registered in BuildRunningProjectsTab. The two-way binding keeps the toggle and
        // the card's IsCardView in step.
        viewToggle.Bind(ListViewToggle.IsCardViewProperty, new Binding("#ProjectsListCard.IsCardView", BindingMode.TwoWay)
        {
            NameScope = new WeakReference<INameScope?>(nameScope)
        });
        subtitle.Children.Add(viewToggle);

        return subtitle;
    }

    /// <summary>
    /// A click runs SelectTabCommand with the tab index. The checked state then follows
    /// SelectedTabIndex through TabBinding instead of the radio group. For example, clicking
    /// "DraftProjects" sends "1", and that segment shows as checked once the view model's index
    /// makes the converted binding true for "1".
    /// </summary>
    private RadioButton CreateSegment(string tabIndex, string textKey)
    {
        var segment = new RadioButton { GroupName = "ProjectSegments" };
        segment.Classes.Add("Segment");
        var isChecked = TabBinding(tabIndex);
        // ToggleButton.IsChecked binds two-way by default. OneWay keeps a click from writing back
        // through the converter into SelectedTabIndex.
        isChecked.Mode = BindingMode.OneWay;
        segment.Bind(ToggleButton.IsCheckedProperty, isChecked);
        segment.Bind(Button.CommandProperty, new Binding("SelectTabCommand"));
        segment.CommandParameter = tabIndex;
        SetLocalized(segment, ContentControl.ContentProperty, textKey);
        return segment;
    }

    /// <summary>
    /// The toolbar shows only on the running tab. It holds the search box, the permission-gated add
    /// button and an overflow menu with export and column options.
    /// </summary>
    private Control BuildToolbar()
    {
        var toolbar = new Grid();
        toolbar.Bind(Visual.IsVisibleProperty, TabBinding("0"));

        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        actions.SetValue(StackPanel.SpacingProperty, FindStaticResource("GapDefault"));
        actions.VerticalAlignment = VerticalAlignment.Center;
        toolbar.Children.Add(actions);

        var search = new TextBox { Width = 200d, VerticalAlignment = VerticalAlignment.Center };
        search.Classes.Add("Search");
        SetLocalized(search, TextBox.WatermarkProperty, "SearchHere");
        search.Bind(TextBox.TextProperty, new Binding("SearchText", BindingMode.TwoWay));
        actions.Children.Add(search);

        var addProject = new Button();
        addProject.Classes.Add("Primary");
        addProject.Bind(Button.CommandProperty, new Binding("AddProjectCommand"));
        SetLocalized(addProject, ContentControl.ContentProperty, "AddProject");
        // With no path, the binding's value is the DataContext itself. PermissionConverter
        // receives it along with the permission name as parameter, and its result decides the
        // button's visibility.
        addProject.Bind(Visual.IsVisibleProperty, new Binding
        {
            Converter = (IValueConverter?)FindStaticResource("PermissionConverter"),
            ConverterParameter = "Permissions.Projects.Projects.Create"
        });
        actions.Children.Add(addProject);

        var overflow = new ToolbarOverflow();
        actions.Children.Add(overflow);

        var overflowActions = new StackPanel { Spacing = 0d };
        overflow.Actions = overflowActions;

        var export = new ToolbarAction();
        export.SetValue(ToolbarAction.IconProperty, FindStaticResource("SaveIcon"));
        export.Bind(ToolbarAction.CommandProperty, new Binding("ExportCommand"));
        SetLocalized(export, ToolbarAction.TextProperty, "Export");
        overflowActions.Children.Add(export);

        var columnsMenu = new ColumnsMenuSection();
        // The same "Columns" value is bound to the running grid's ListColumns options, whose
        // columns carry keys from ListColumns.SetKey.
        columnsMenu.Bind(ColumnsMenuSection.ColumnsProperty, new Binding("Columns"));
        overflowActions.Children.Add(columnsMenu);

        return toolbar;
    }

    /// <summary>
    /// All tab panels sit in one Panel and overlap, so only their bound visibility decides which
    /// one shows. The error banner is added last and is drawn above them.
    /// </summary>
    private Control BuildPageContent(NameScope nameScope)
    {
        var pageContent = new Panel();
        pageContent.SetValue(Layoutable.MarginProperty, FindStaticResource("GapGroupX"));

        pageContent.Children.Add(BuildRunningProjectsTab(nameScope));
        pageContent.Children.Add(BuildDraftProjectsTab(nameScope));

        var searchTab = new Panel();
        searchTab.Bind(Visual.IsVisibleProperty, TabBinding("2"));
        var advancedSearch = new AdvancedProjectSearchTab();
        advancedSearch.Bind(StyledElement.DataContextProperty, new Binding("AdvancedProjectSearchVm"));
        searchTab.Children.Add(advancedSearch);
        pageContent.Children.Add(searchTab);
        // Why a delete was refused (a programme with units sold or reserved).
        pageContent.Children.Add(new SaveErrorBanner());

        return pageContent;
    }

    private Control BuildRunningProjectsTab(NameScope nameScope)
    {
        var runningTab = new Panel();
        runningTab.Bind(Visual.IsVisibleProperty, TabBinding("0"));

        // The name "ProjectsListCard" must match the "#ProjectsListCard" path in BuildSubtitle.
        var card = new ListCardView { Name = "ProjectsListCard" };
        nameScope.Register("ProjectsListCard", card);
        card.SettingsKey = "projects";
        card.Bind(ListCardView.ItemsSourceProperty, new Binding("ProjectsList"));
        card.Bind(ListCardView.SelectedItemProperty, new Binding("SelectedProject", BindingMode.TwoWay));
        // The factories ignore the item and build new controls for each card. The item reaches the
        // controls through their DataContext.
        card.CardTemplate = new FuncDataTemplate<object>((_, _) => BuildProjectCard());
        card.CardActionsTemplate = new FuncDataTemplate<object>((_, _) => BuildProjectCardActions());

        var runningGrid = new DataGrid { IsReadOnly = true };
        // The card and its grid share the ProjectsList source and the SelectedProject selection.
        card.ListContent = runningGrid;
        runningGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("ProjectsList"));
        runningGrid.Bind(ListColumns.OptionsProperty, new Binding("Columns"));
        runningGrid.VerticalAlignment = VerticalAlignment.Stretch;
        runningGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        // Without horizontal scrolling, the star columns split whatever width is left. The star
        // weights sum to 8.2, so after the 44-pixel actions column, Name gets 2.5/8.2, about 30%,
        // and Blocks gets 1.2/8.2, about 15%.
        runningGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        runningGrid.Name = "runningProjectsGrid";
        nameScope.Register("runningProjectsGrid", runningGrid);
        AddSelectionBehavior(runningGrid, "SelectedProject");

        var nameColumn = TemplateColumn("Name", Star(2.5), BuildNameCell);
        ListColumns.SetKey(nameColumn, "Name");
        runningGrid.Columns.Add(nameColumn);

        var blocksColumn = TextColumn("NumberOfBlocs", new Binding("BlocksQty"), Star(1.2));
        ListColumns.SetKey(blocksColumn, "NumberOfBlocs");
        runningGrid.Columns.Add(blocksColumn);

        var totalColumn = TemplateColumn("Total", Star(1.5), BuildTotalCell);
        ListColumns.SetKey(totalColumn, "Total");
        runningGrid.Columns.Add(totalColumn);

        var statusColumn = TemplateColumn("Status", Star(1.4), BuildStatusCell);
        ListColumns.SetKey(statusColumn, "Status");
        runningGrid.Columns.Add(statusColumn);

        var progressColumn = TemplateColumn("Progress", Star(1.6), BuildProgressCell);
        ListColumns.SetKey(progressColumn, "Progress");
        runningGrid.Columns.Add(progressColumn);

        runningGrid.Columns.Add(ActionsColumn(BuildActionsCell));

        runningTab.Children.Add(card);
        // The empty state comes after the card so that it is drawn on top when the list has no
        // items.
        runningTab.Children.Add(CreateEmptyState("ProjectsList", "NoProjectsTitle", "NoProjectsDescription"));

        return runningTab;
    }

    /// <summary>
    /// Unlike the running tab, the draft tab has no card view and no column keys. Its star weights
    /// 3, 2, 2 and 1.5 sum to 8.5, so Name takes about 35% of the width beside the actions column.
    /// </summary>
    private Control BuildDraftProjectsTab(NameScope nameScope)
    {
        var draftTab = new Panel();
        draftTab.Bind(Visual.IsVisibleProperty, TabBinding("1"));

        var draftGrid = new DataGrid { IsReadOnly = true };
        draftGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("DraftProjectsList"));
        draftGrid.VerticalAlignment = VerticalAlignment.Stretch;
        draftGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        draftGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        draftGrid.Name = "draftProjectsGrid";
        nameScope.Register("draftProjectsGrid", draftGrid);
        AddSelectionBehavior(draftGrid, "SelectedDraftProject");

        draftGrid.Columns.Add(TemplateColumn("Name", Star(3), BuildDraftNameCell));
        draftGrid.Columns.Add(TextColumn("NumberOfBlocs", new Binding("BlocksQty"), Star(2)));
        // The cost text goes through CurrencyConverter. OneWay means no edit is ever converted
        // back.
        draftGrid.Columns.Add(TextColumn("TotalCost", new Binding("TotalCost", BindingMode.OneWay)
        {
            Converter = (IValueConverter?)FindStaticResource("CurrencyConverter")
        }, Star(2)));
        draftGrid.Columns.Add(TextColumn("Progress", new Binding("Progress"), Star(1.5)));
        draftGrid.Columns.Add(ActionsColumn(BuildDraftActionsCell));

        draftTab.Children.Add(draftGrid);
        draftTab.Children.Add(CreateEmptyState("DraftProjectsList", "NoDraftProjectsTitle", "NoDraftProjectsDescription"));

        return draftTab;
    }

    /// <summary>
    /// Attaches a DataGridBehavior whose SelectedItem is bound two levels deep. For example,
    /// "SelectedDraftProject" becomes "DataContext.SelectedDraftProject" read from the grid.
    /// </summary>
    private static void AddSelectionBehavior(DataGrid grid, string selectedItemPath)
    {
        var behavior = new DataGridBehavior();
        // A behavior has no DataContext of its own: the path is read from the grid's.
        behavior.Bind(DataGridBehavior.SelectedItemProperty, new Binding("DataContext." + selectedItemPath) { Source = grid });
        Interaction.GetBehaviors(grid).Add(behavior);
    }

    /// <summary>
    /// buildCell runs once for each cell the grid creates. Every cell gets a fresh control whose
    /// DataContext is its row item.
    /// </summary>
    private static DataGridTemplateColumn TemplateColumn(string headerKey, DataGridLength width, Func<Control> buildCell)
    {
        var column = new DataGridTemplateColumn();
        SetLocalized(column, DataGridColumn.HeaderProperty, headerKey);
        column.Width = width;
        column.CellTemplate = new FuncDataTemplate<object>((_, _) => buildCell());
        return column;
    }

    private static DataGridTextColumn TextColumn(string headerKey, IBinding binding, DataGridLength width)
    {
        var column = new DataGridTextColumn { Binding = binding };
        SetLocalized(column, DataGridColumn.HeaderProperty, headerKey);
        column.Width = width;
        return column;
    }

    /// <summary>
    /// A narrow, fixed 44-pixel column without a header. Its cells get the "IsClickAbleElement" and
    /// "Flush" classes for styling.
    /// </summary>
    private static DataGridTemplateColumn ActionsColumn(Func<Control> buildCell)
    {
        var column = new DataGridTemplateColumn();
        column.CellStyleClasses.Add("IsClickAbleElement");
        column.CellStyleClasses.Add("Flush");
        column.Width = new DataGridLength(44);
        column.CellTemplate = new FuncDataTemplate<object>((_, _) => buildCell());
        return column;
    }

    /// <summary>
    /// Shared empty state for a list: it shows loading while IsLoaded is false, plus the load error
    /// text. Visibility uses "!" on the list's Count, so a count of 0 gives true and any other
    /// count gives false.
    /// </summary>
    private static EmptyState CreateEmptyState(string listPath, string titleKey, string descriptionKey)
    {
        var emptyState = new EmptyState();
        emptyState.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
        emptyState.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
        emptyState.Bind(Visual.IsVisibleProperty, new Binding("!" + listPath + ".Count"));
        SetLocalized(emptyState, EmptyState.MessageProperty, titleKey);
        SetLocalized(emptyState, EmptyState.HintProperty, descriptionKey);
        return emptyState;
    }

    /// <summary>
    /// Builds a proportional width. For example, Star(2) takes twice the share of Star(1).
    /// </summary>
    private static DataGridLength Star(double value) => new(value, DataGridLengthUnitType.Star);

    /// <summary>
    /// A new Binding is returned on each call. This matters because CreateSegment changes the Mode
    /// of the one it gets, and a shared instance would pass that change to every other user.
    /// </summary>
    private Binding TabBinding(string tabIndex) => new("SelectedTabIndex")
    {
        Converter = (IValueConverter?)FindStaticResource("EqualityConverter"),
        ConverterParameter = tabIndex
    };

    /// <summary>
    /// Searches this control and its ancestors first. If nothing is found, or the control has no
    /// parent yet while the page is being built, it falls back to the application resources. It
    /// returns null when neither has the key or no application exists.
    /// </summary>
    private object? FindStaticResource(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

    /// <summary>
    /// The localize extension is evaluated with no service provider. A binding result is bound, so
    /// the target follows it. Any other value is set once and does not change later.
    /// </summary>
    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
