namespace CytaVex.Apps.MVVM.ViewModels.Interfaces;

/// <summary>
/// A dashboard widget that is shown only while <see cref="IsAvailable"/> is true.
/// </summary>
public interface IConditionalWidget
{
    bool IsAvailable { get; }
}
