namespace CytaVex.Apps.MVVM.Controls;

/// <summary>One segment of <see cref="SegmentedTabs"/>: the key a view model selects by, and its text.</summary>
public class SegmentedTabItem
{
    public SegmentedTabItem(string key)
    {
        Key = key;
    }

    public string Key { get; }

    public string Text { get; set; }

    public override string ToString() => Text ?? Key;
}
