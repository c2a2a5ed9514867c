using Avalonia;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.MVVM.Behaviors;

/// <summary>
/// Joins a tab control to its <see cref="TabLayoutSet"/>: <c>TabLayout.Options</c> on the tab
/// control, <c>TabLayout.Key</c> on each tab. The selected tab and
/// <see cref="TabLayoutSet.SelectedKey"/> follow each other; a tab shows while its
/// <c>TabLayout.Available</c> (e.g. a permission) is true.
/// </summary>
public static class TabLayout
{
    public static readonly AttachedProperty<TabLayoutSet> OptionsProperty =
        AvaloniaProperty.RegisterAttached<TabControl, TabLayoutSet>("Options", typeof(TabLayout));

    public static readonly AttachedProperty<string> KeyProperty =
        AvaloniaProperty.RegisterAttached<TabItem, string>("Key", typeof(TabLayout));

    public static readonly AttachedProperty<bool> AvailableProperty =
        AvaloniaProperty.RegisterAttached<TabItem, bool>("Available", typeof(TabLayout), true);

    static TabLayout()
    {
        OptionsProperty.Changed.AddClassHandler<TabControl>((tabs, _) => Attach(tabs));
        AvailableProperty.Changed.AddClassHandler<TabItem>((tab, _) =>
        {
            tab.IsVisible = GetAvailable(tab);
            if (tab.Parent is TabControl tabs)
                Refresh(tabs);
        });
    }

    public static TabLayoutSet GetOptions(TabControl tabs) => tabs.GetValue(OptionsProperty);

    public static void SetOptions(TabControl tabs, TabLayoutSet value) => tabs.SetValue(OptionsProperty, value);

    public static string GetKey(TabItem tab) => tab.GetValue(KeyProperty);

    public static void SetKey(TabItem tab, string value) => tab.SetValue(KeyProperty, value);

    public static bool GetAvailable(TabItem tab) => tab.GetValue(AvailableProperty);

    public static void SetAvailable(TabItem tab, bool value) => tab.SetValue(AvailableProperty, value);

    private static void Attach(TabControl tabs)
    {
        var set = GetOptions(tabs);
        if (set == null)
            return;

        set.PropertyChanged += (_, e) =>
        {
            if (ReferenceEquals(GetOptions(tabs), set) && e.PropertyName == nameof(TabLayoutSet.SelectedKey))
                Select(tabs, set.SelectedKey);
        };
        tabs.SelectionChanged += (_, _) =>
        {
            if (ReferenceEquals(GetOptions(tabs), set) && tabs.SelectedItem is TabItem { } tab && GetKey(tab) is { } key)
                set.SelectedKey = key;
        };

        Refresh(tabs);
        Select(tabs, set.SelectedKey);
    }

    private static IEnumerable<TabItem> Tabs(TabControl tabs) => tabs.Items.OfType<TabItem>();

    private static void Select(TabControl tabs, string key)
    {
        var tab = Tabs(tabs).FirstOrDefault(t => t.IsVisible && GetKey(t) == key);
        if (tab != null && !ReferenceEquals(tabs.SelectedItem, tab))
            tabs.SelectedItem = tab;
    }

    private static void Refresh(TabControl tabs)
    {
        foreach (var tab in Tabs(tabs))
            tab.IsVisible = GetAvailable(tab);
        // A hidden selected tab gives way to the first one shown.
        if (tabs.SelectedItem is TabItem { IsVisible: false })
            tabs.SelectedItem = Tabs(tabs).FirstOrDefault(t => t.IsVisible);
    }
}
