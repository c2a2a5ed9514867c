namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// One tab of a sheet: its key (the value of <c>TabLayout.Key</c> on the tab item), the key of its
/// label, and whether the sheet opens on it.
/// </summary>
public class TabOption
{
    public TabOption(string key, string label, bool isActive = false)
    {
        Key = key;
        Label = label;
        IsActive = isActive;
    }

    public string Key { get; }

    public string Label { get; }

    public bool IsActive { get; }
}
