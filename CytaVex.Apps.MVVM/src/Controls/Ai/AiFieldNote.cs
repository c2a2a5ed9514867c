using Avalonia;
using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls.Ai;

/// <summary>
/// The note under a field that the assistant filled from a document: "read from the document"
/// while <see cref="IsGuessed"/>, plus a <see cref="Note"/> and a <see cref="Warning"/> to check.
/// </summary>
public class AiFieldNote : TemplatedControl
{
    public static readonly StyledProperty<bool> IsGuessedProperty =
        AvaloniaProperty.Register<AiFieldNote, bool>(nameof(IsGuessed));

    public static readonly StyledProperty<string> NoteProperty =
        AvaloniaProperty.Register<AiFieldNote, string>(nameof(Note));

    public static readonly StyledProperty<string> WarningProperty =
        AvaloniaProperty.Register<AiFieldNote, string>(nameof(Warning));

    public bool IsGuessed
    {
        get => GetValue(IsGuessedProperty);
        set => SetValue(IsGuessedProperty, value);
    }

    public string Note
    {
        get => GetValue(NoteProperty);
        set => SetValue(NoteProperty, value);
    }

    public string Warning
    {
        get => GetValue(WarningProperty);
        set => SetValue(WarningProperty, value);
    }
}
