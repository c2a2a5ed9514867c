using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// The "Filters" button of a list toolbar, with the number of active filters as a badge. It opens
/// a flyout with the page's <see cref="FilterContent"/> and the Reset and Apply buttons; both run
/// their command and close the flyout.
/// </summary>
public class FilterButton : SlotControl
{
    public static readonly StyledProperty<int> ActiveCountProperty =
        AvaloniaProperty.Register<FilterButton, int>(nameof(ActiveCount));

    public static readonly StyledProperty<ICommand> ApplyCommandProperty =
        AvaloniaProperty.Register<FilterButton, ICommand>(nameof(ApplyCommand));

    public static readonly StyledProperty<ICommand> ResetCommandProperty =
        AvaloniaProperty.Register<FilterButton, ICommand>(nameof(ResetCommand));

    public static readonly StyledProperty<object> FilterContentProperty =
        AvaloniaProperty.Register<FilterButton, object>(nameof(FilterContent));

    public static readonly StyledProperty<bool> IsOpenProperty =
        AvaloniaProperty.Register<FilterButton, bool>(nameof(IsOpen));

    public int ActiveCount
    {
        get => GetValue(ActiveCountProperty);
        set => SetValue(ActiveCountProperty, value);
    }

    public ICommand ApplyCommand
    {
        get => GetValue(ApplyCommandProperty);
        set => SetValue(ApplyCommandProperty, value);
    }

    public ICommand ResetCommand
    {
        get => GetValue(ResetCommandProperty);
        set => SetValue(ResetCommandProperty, value);
    }

    public object FilterContent
    {
        get => GetValue(FilterContentProperty);
        set => SetValue(FilterContentProperty, value);
    }

    /// <summary>The filter popup is open.</summary>
    public bool IsOpen
    {
        get => GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        if (e.NameScope.Find<Button>("PART_Apply") is { } apply)
            apply.Click += (_, _) => IsOpen = false;
        if (e.NameScope.Find<Button>("PART_Reset") is { } reset)
            reset.Click += (_, _) => IsOpen = false;
    }

    protected override bool IsSlot(AvaloniaProperty property) => property == FilterContentProperty;
}
