namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// Lets a screen open another page of the main window by its view model type; the main window
/// attaches its navigation when it is built. Before that, nothing opens.
/// </summary>
public class PageNavigationService
{
    private Func<Type, Task> _navigate;

    public static PageNavigationService Instance { get; } = new();

    public void Attach(Func<Type, Task> navigate) => _navigate = navigate;

    public Task OpenPageAsync(Type pageViewModelType) =>
        _navigate is null || pageViewModelType is null ? Task.CompletedTask : _navigate(pageViewModelType);
}
