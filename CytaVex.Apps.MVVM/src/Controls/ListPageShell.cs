using Avalonia;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// The frame of a list page: the title with its subtitle and an optional header on the left, the
/// toolbar on the right, filter chips below them, the page content filling the rest and a footer
/// (usually a <see cref="PaginationFooter"/>) at the bottom.
/// </summary>
public class ListPageShell : SlotControl
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<ListPageShell, string>(nameof(Title));

    public static readonly StyledProperty<object> HeaderProperty =
        AvaloniaProperty.Register<ListPageShell, object>(nameof(Header));

    public static readonly StyledProperty<object> SubtitleProperty =
        AvaloniaProperty.Register<ListPageShell, object>(nameof(Subtitle));

    public static readonly StyledProperty<object> ToolbarProperty =
        AvaloniaProperty.Register<ListPageShell, object>(nameof(Toolbar));

    public static readonly StyledProperty<object> FilterChipsProperty =
        AvaloniaProperty.Register<ListPageShell, object>(nameof(FilterChips));

    public static readonly StyledProperty<object> PageContentProperty =
        AvaloniaProperty.Register<ListPageShell, object>(nameof(PageContent));

    public static readonly StyledProperty<object> FooterProperty =
        AvaloniaProperty.Register<ListPageShell, object>(nameof(Footer));

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public object Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public object Subtitle
    {
        get => GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public object Toolbar
    {
        get => GetValue(ToolbarProperty);
        set => SetValue(ToolbarProperty, value);
    }

    public object FilterChips
    {
        get => GetValue(FilterChipsProperty);
        set => SetValue(FilterChipsProperty, value);
    }

    public object PageContent
    {
        get => GetValue(PageContentProperty);
        set => SetValue(PageContentProperty, value);
    }

    public object Footer
    {
        get => GetValue(FooterProperty);
        set => SetValue(FooterProperty, value);
    }

    protected override bool IsSlot(AvaloniaProperty property) =>
        property == HeaderProperty || property == SubtitleProperty || property == ToolbarProperty
        || property == FilterChipsProperty || property == PageContentProperty || property == FooterProperty;
}
