using Avalonia;
using Avalonia.Controls.Primitives;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>A toolbar button that opens a <see cref="ColumnsMenuSection"/> for the list's <see cref="Columns"/>.</summary>
public class ColumnsButton : TemplatedControl
{
    public static readonly StyledProperty<ListColumnSet> ColumnsProperty =
        AvaloniaProperty.Register<ColumnsButton, ListColumnSet>(nameof(Columns));

    public ListColumnSet Columns
    {
        get => GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }
}
