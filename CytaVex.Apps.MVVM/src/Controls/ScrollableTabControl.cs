using Avalonia.Controls;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>A tab control whose tab strip scrolls sideways when the tabs don't fit.</summary>
public class ScrollableTabControl : TabControl
{
    protected override Type StyleKeyOverride => typeof(ScrollableTabControl);
}
