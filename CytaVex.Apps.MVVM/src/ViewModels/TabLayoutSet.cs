using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// The tabs of one sheet and the one selected. The view selects the tab item whose key is
/// <see cref="SelectedKey"/> and writes it back when the user changes tab.
/// </summary>
public class TabLayoutSet : ReactiveObject
{
    public TabLayoutSet(string key, params TabOption[] tabs)
    {
        Key = key;
        Tabs = tabs ?? [];
        SelectedKey = (Tabs.FirstOrDefault(t => t.IsActive) ?? Tabs.FirstOrDefault())?.Key;
    }

    public string Key { get; }

    public IReadOnlyList<TabOption> Tabs { get; }

    [Reactive] public string SelectedKey { get; set; }
}
