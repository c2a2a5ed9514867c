using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// One action of a toolbar overflow or row menu: an icon, a text and an optional suffix (e.g. a
/// sort direction "A→Z"); a destructive action shows in red. It is a button, so Command,
/// CommandParameter and Click work as on any button.
/// </summary>
public class ToolbarAction : Button
{
    public static readonly StyledProperty<Geometry> IconProperty =
        AvaloniaProperty.Register<ToolbarAction, Geometry>(nameof(Icon));

    public static readonly StyledProperty<string> TextProperty =
        AvaloniaProperty.Register<ToolbarAction, string>(nameof(Text));

    public static readonly StyledProperty<string> SuffixProperty =
        AvaloniaProperty.Register<ToolbarAction, string>(nameof(Suffix));

    public static readonly StyledProperty<bool> IsDestructiveProperty =
        AvaloniaProperty.Register<ToolbarAction, bool>(nameof(IsDestructive));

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

    public string Suffix
    {
        get => GetValue(SuffixProperty);
        set => SetValue(SuffixProperty, value);
    }

    public bool IsDestructive
    {
        get => GetValue(IsDestructiveProperty);
        set => SetValue(IsDestructiveProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(ToolbarAction);
}
