using System.Windows.Input;
using Avalonia;
using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>The Cancel and primary (Save, ...) buttons at the foot of an editor.</summary>
public class EditorFooter : TemplatedControl
{
    public static readonly StyledProperty<string> PrimaryTextProperty =
        AvaloniaProperty.Register<EditorFooter, string>(nameof(PrimaryText));

    public static readonly StyledProperty<ICommand> PrimaryCommandProperty =
        AvaloniaProperty.Register<EditorFooter, ICommand>(nameof(PrimaryCommand));

    public static readonly StyledProperty<bool> IsPrimaryEnabledProperty =
        AvaloniaProperty.Register<EditorFooter, bool>(nameof(IsPrimaryEnabled), true);

    /// <summary>Empty means the localized "Cancel".</summary>
    public static readonly StyledProperty<string> CancelTextProperty =
        AvaloniaProperty.Register<EditorFooter, string>(nameof(CancelText));

    public static readonly StyledProperty<ICommand> CancelCommandProperty =
        AvaloniaProperty.Register<EditorFooter, ICommand>(nameof(CancelCommand));

    public string PrimaryText
    {
        get => GetValue(PrimaryTextProperty);
        set => SetValue(PrimaryTextProperty, value);
    }

    public ICommand PrimaryCommand
    {
        get => GetValue(PrimaryCommandProperty);
        set => SetValue(PrimaryCommandProperty, value);
    }

    public bool IsPrimaryEnabled
    {
        get => GetValue(IsPrimaryEnabledProperty);
        set => SetValue(IsPrimaryEnabledProperty, value);
    }

    public string CancelText
    {
        get => GetValue(CancelTextProperty);
        set => SetValue(CancelTextProperty, value);
    }

    public ICommand CancelCommand
    {
        get => GetValue(CancelCommandProperty);
        set => SetValue(CancelCommandProperty, value);
    }
}
