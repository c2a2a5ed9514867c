/*
 * Shows a TabsButton over a TabLayoutSet, opens it through its inner ToggleButton and picks a tab
 * from its list. Visible containers are counted before and after opening, and every value is
 * captured before the window closes.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.MVVM.Tests.Controls;

/// <summary>The tabs button a sheet places beside its actions.</summary>
public class TabsButtonTests
{
    [AvaloniaFact]
    public void The_tabs_button_shows_its_tabs_only_when_opened_and_a_chosen_tab_is_selected()
    {
        var tabs = new TabLayoutSet("ApartmentSettingsSheet",
            new TabOption("Facade", "ApartmentFacades", true), new TabOption("Mode", "ApartmentModes"), new TabOption("Type", "ApartmentTypes"));
        var button = new TabsButton { Tabs = tabs };
        var window = new Window { Width = 600, Height = 400, Content = new StackPanel { Children = { button } } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // Counts the realized containers that are effectively visible; while the button is shut
        // there are none.
        var shutItems = button.GetRealizedContainers().Count(item => item.IsEffectivelyVisible);

        var toggle = button.GetVisualDescendants().OfType<ToggleButton>().Single();
        // Checking the toggle opens the list, and RunJobs lets its items be realized.
        toggle.IsChecked = true;
        Dispatcher.UIThread.RunJobs();
        var openItems = button.GetRealizedContainers().OfType<ListBoxItem>().ToList();
        // Selecting the second item sets SelectedKey to that option's key, "Mode", and unchecks
        // the toggle, which closes the list.
        openItems[1].IsSelected = true;
        Dispatcher.UIThread.RunJobs();
        window.Close();

        Assert.Equal(0, shutItems);
        Assert.Equal(3, openItems.Count(item => item.IsEffectivelyVisible));
        Assert.Equal("Mode", tabs.SelectedKey);
        Assert.False(toggle.IsChecked);
    }
}
