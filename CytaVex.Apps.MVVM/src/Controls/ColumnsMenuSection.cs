using Avalonia;
using Avalonia.Controls.Primitives;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// The "Columns" part of a list's menu: a check box per column of <see cref="Columns"/> to show or
/// hide it (required columns can't be unchecked) and a button that shows the columns as declared.
/// </summary>
public class ColumnsMenuSection : TemplatedControl
{
    public static readonly StyledProperty<ListColumnSet> ColumnsProperty =
        AvaloniaProperty.Register<ColumnsMenuSection, ListColumnSet>(nameof(Columns));

    public ListColumnSet Columns
    {
        get => GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    /// <summary>Shows every column as declared (the Reset button).</summary>
    public void Reset() => Columns?.Reset();
}
