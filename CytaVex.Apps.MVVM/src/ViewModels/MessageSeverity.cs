namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// How long a message from <see cref="ViewModelBase.DisplayError(string, MessageSeverity)"/> stays.
/// </summary>
public enum MessageSeverity
{
    Information,
    Warning,
    Error
}
