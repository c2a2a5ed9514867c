/*
 * Exercises the attached properties that tie a ListColumnSet to a DataGrid and a TabLayoutSet to a
 * ScrollableTabControl, and the percentage input filter on a TextBox. Each attached property
 * matches items to options through the key set on them. The links stay live: later changes to an
 * option or to the selected key update the control, and a selection made in the control updates
 * the set.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.MVVM.Tests.Controls;

/// <summary>The column chooser and the tab strip: a list's ListColumnSet and a sheet's TabLayoutSet drive the view; the percentage filter judges what a keystroke leaves.</summary>
public class LayoutBehaviorTests
{
    [AvaloniaFact]
    public void Unchecking_a_column_hides_its_grid_column_and_checking_it_shows_it_again()
    {
        var columns = new ListColumnSet("Clients",
            new ColumnOption("Name", "Name", true, true, true),
            new ColumnOption("City", "City", true, false, true));
        var name = new DataGridTextColumn();
        var city = new DataGridTextColumn();
        var free = new DataGridTextColumn();
        // Keys link grid columns to options. The third column has none and is never touched, so it
        // stays visible.
        ListColumns.SetKey(name, "Name");
        ListColumns.SetKey(city, "City");
        var grid = new DataGrid { Columns = { name, city, free } };
        // The options are attached after the columns exist, and the later IsVisible changes reach
        // the grid without attaching again.
        ListColumns.SetOptions(grid, columns);

        columns.Options[1].IsVisible = false;

        Assert.False(city.IsVisible);
        Assert.True(name.IsVisible);
        Assert.True(free.IsVisible);

        columns.Options[1].IsVisible = true;
        Assert.True(city.IsVisible);
    }

    [AvaloniaFact]
    public void The_sheet_opens_on_its_active_tab_and_the_selected_tab_is_written_back()
    {
        var layout = new TabLayoutSet("ListingSheet",
            new TabOption("Overview", "Overview"),
            new TabOption("Pieces", "Pieces", isActive: true));
        var overview = new TabItem { Header = "Overview" };
        var pieces = new TabItem { Header = "Pieces" };
        TabLayout.SetKey(overview, "Overview");
        TabLayout.SetKey(pieces, "Pieces");
        var tabs = new ScrollableTabControl { Items = { overview, pieces } };
        var window = new Window { Content = tabs };
        // The window is shown before the options are attached, so the tab control is live when
        // TabLayout selects the option marked active.
        window.Show();

        TabLayout.SetOptions(tabs, layout);
        Assert.Same(pieces, tabs.SelectedItem);

        // Selecting a tab in the control writes its key into SelectedKey, and setting SelectedKey
        // selects the matching tab.
        tabs.SelectedItem = overview;
        Assert.Equal("Overview", layout.SelectedKey);

        layout.SelectedKey = "Pieces";
        Assert.Same(pieces, tabs.SelectedItem);
        window.Close();
    }

    // A percentage box whose whole value is selected takes the digit typed over it, as in a sale's confirmation
    [AvaloniaFact]
    public void A_selected_percentage_is_replaced_by_the_digit_typed_over_it()
    {
        var box = new TextBox { Text = "50" };
        TextInputFilterBehavior.SetEnablePercentageInputFilter(box, true);
        var window = new Window { Content = box };
        window.Show();
        // The box needs focus and its whole text selected for the headless KeyTextInput to act on
        // "50". The "7" then replaces the selection and passes the filter.
        box.Focus();
        box.SelectAll();

        window.KeyTextInput("7");

        Assert.Equal("7", box.Text);
        window.Close();
    }
}
