using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.Views;

/// <summary>
/// The advanced search page, built in code in its plainest form (the page's markup is not in the
/// tree): the unit kinds, the programmes and the statuses to search, the search and reset
/// buttons, and the units found, a click opening the unit.
/// </summary>
public partial class AdvancedProjectSearch
{
    public AdvancedProjectSearch() => Content = BuildLayout();

    /// <summary>The search form and its results, bound to an advanced search view model; the project list's search tab shows it too.</summary>
    internal static Control BuildLayout()
    {
        var filters = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 24 };
        filters.Children.Add(Column("Type", Choices("ProjectEntityTypes", "EntityType", localized: true)));
        var projects = new StackPanel { Spacing = 4 };
        projects.Children.Add(Bound(new TextBox { MinWidth = 200 }, TextBox.TextProperty, "SearchProjectText", BindingMode.TwoWay));
        projects.Children.Add(Choices("SearchedProjects", "Name"));
        filters.Children.Add(Column("Projects", projects));
        filters.Children.Add(Column("Status", Choices("Statuses", "Status", localized: true)));

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        actions.Children.Add(Action("Search", "SearchCommand"));
        actions.Children.Add(Action("Reset", "ClearCommand"));

        var results = new ListBox
        {
            ItemTemplate = new FuncDataTemplate<SearchProjectEntityModel>((_, _) =>
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 16 };
                row.Children.Add(Bound(new TextBlock { Classes = { "BodyStrong" } }, TextBlock.TextProperty, "EntityName"));
                row.Children.Add(Bound(new TextBlock(), TextBlock.TextProperty, "ProjectName"));
                row.Children.Add(Localized(new TextBlock(), new Binding("Status")));
                row.Children.Add(Bound(new TextBlock(), TextBlock.TextProperty, "TotalPrice"));
                return row;
            })
        };
        results.Bind(ItemsControl.ItemsSourceProperty, new Binding("SearchResults"));
        results.Bind(Avalonia.Controls.Primitives.SelectingItemsControl.SelectedItemProperty, new Binding("SelectedSearchResult", BindingMode.TwoWay));

        var page = new DockPanel { Margin = new Thickness(16) };
        var top = new StackPanel { Spacing = 12 };
        top.Children.Add(filters);
        top.Children.Add(actions);
        DockPanel.SetDock(top, Dock.Top);
        page.Children.Add(top);
        page.Children.Add(results);
        return page;
    }

    /// <summary>A list of filter rows, each ticked through its own SelectCommand.</summary>
    private static ItemsControl Choices(string itemsPath, string textPath, bool localized = false)
    {
        var list = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) =>
            {
                var box = Bound(new CheckBox(), Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty, "IsSelected", BindingMode.OneWay);
                box.Bind(Button.CommandProperty, new Binding("SelectCommand"));
                box.Content = localized
                    ? Localized(new TextBlock(), new Binding(textPath))
                    : Bound(new TextBlock(), TextBlock.TextProperty, textPath);
                return box;
            })
        };
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        return list;
    }

    private static StackPanel Column(string titleKey, Control content)
    {
        var column = new StackPanel { Spacing = 4 };
        column.Children.Add(Localized(new TextBlock { Classes = { "Meta" } }, titleKey));
        column.Children.Add(content);
        return column;
    }

    private static Button Action(string key, string commandPath) =>
        Bound(new Button { Content = Localized(new TextBlock(), key) }, Button.CommandProperty, commandPath);

    private static T Bound<T>(T control, AvaloniaProperty property, string path, BindingMode mode = BindingMode.Default) where T : Control
    {
        control.Bind(property, new Binding(path, mode));
        return control;
    }

    private static TextBlock Localized(TextBlock text, object keyOrBinding)
    {
        var value = (keyOrBinding is Binding binding ? new LanguageLocalizeExtension(binding) : new LanguageLocalizeExtension((string)keyOrBinding)).ProvideValue(null!);
        if (value is IBinding bound)
            text.Bind(TextBlock.TextProperty, bound);
        else
            text.Text = value as string;
        return text;
    }
}
