using Avalonia;

namespace CytaVex.Apps.MVVM.Components;

/// <summary>
/// A page laid out as a form or table: <see cref="HeaderActions"/> at the top right and the
/// content below. <see cref="Scroll"/> ("RowsTable": only the rows scroll, else the whole page)
/// and <see cref="Toolbar"/> ("Top" or "Bottom", where the header actions sit) choose the layout;
/// <see cref="IsToolbarShadow"/> draws a shadow under the toolbar.
/// </summary>
public class FormView : Controls.SlotControl
{
    public static readonly StyledProperty<string> ScrollProperty =
        AvaloniaProperty.Register<FormView, string>(nameof(Scroll));

    public static readonly StyledProperty<string> ToolbarProperty =
        AvaloniaProperty.Register<FormView, string>(nameof(Toolbar), "Top");

    public static readonly StyledProperty<bool> IsToolbarShadowProperty =
        AvaloniaProperty.Register<FormView, bool>(nameof(IsToolbarShadow));

    public static readonly StyledProperty<bool> ShowFilterProperty =
        AvaloniaProperty.Register<FormView, bool>(nameof(ShowFilter), true);

    public static readonly StyledProperty<object> HeaderActionsProperty =
        AvaloniaProperty.Register<FormView, object>(nameof(HeaderActions));

    public static readonly StyledProperty<object> ContentProperty =
        AvaloniaProperty.Register<FormView, object>(nameof(Content));

    public string Scroll
    {
        get => GetValue(ScrollProperty);
        set => SetValue(ScrollProperty, value);
    }

    public string Toolbar
    {
        get => GetValue(ToolbarProperty);
        set => SetValue(ToolbarProperty, value);
    }

    public bool IsToolbarShadow
    {
        get => GetValue(IsToolbarShadowProperty);
        set => SetValue(IsToolbarShadowProperty, value);
    }

    /// <summary>The filter row above the content shows.</summary>
    public bool ShowFilter
    {
        get => GetValue(ShowFilterProperty);
        set => SetValue(ShowFilterProperty, value);
    }

    public object HeaderActions
    {
        get => GetValue(HeaderActionsProperty);
        set => SetValue(HeaderActionsProperty, value);
    }

    [Avalonia.Metadata.Content]
    public object Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    protected override bool IsSlot(AvaloniaProperty property) => property == HeaderActionsProperty || property == ContentProperty;
}
