using Avalonia;
using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>The two buttons that switch a <see cref="ListCardView"/> between rows and cards.</summary>
public class ListViewToggle : TemplatedControl
{
    public static readonly StyledProperty<bool> IsCardViewProperty =
        AvaloniaProperty.Register<ListViewToggle, bool>(nameof(IsCardView), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public bool IsCardView
    {
        get => GetValue(IsCardViewProperty);
        set => SetValue(IsCardViewProperty, value);
    }
}
