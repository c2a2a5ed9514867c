using Avalonia;
using Avalonia.Data.Converters;

namespace CytaVex.Apps.MVVM.Converters;

/// <summary>Small converters the library's control templates use.</summary>
public static class TemplateConverters
{
    /// <summary>A one-pixel bottom border when the flag is set (row separators), none otherwise.</summary>
    public static readonly IValueConverter BottomLineIfTrue =
        new FuncValueConverter<bool, Thickness>(on => on ? new Thickness(0, 0, 0, 1) : default);

    /// <summary>True when the count is above zero (e.g. a badge of active filters shows).</summary>
    public static readonly IValueConverter IsAny = new FuncValueConverter<int, bool>(count => count > 0);
}
