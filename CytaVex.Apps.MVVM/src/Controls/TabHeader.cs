using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>The header of a tab: an icon and its text.</summary>
public class TabHeader : TemplatedControl
{
    public static readonly StyledProperty<Geometry> IconProperty =
        AvaloniaProperty.Register<TabHeader, Geometry>(nameof(Icon));

    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<TabHeader, string>(nameof(Text));

    public Geometry Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
