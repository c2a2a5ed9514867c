namespace CytaVex.Apps.MVVM.ViewModels.Interfaces;

/// <summary>
/// A screen model that loads its data when it is first shown rather than when it is built.
/// </summary>
public interface ILazyLoaderViewModel
{
    bool IsLoaded { get; set; }

    /// <summary>
    /// Raised with the new value of <see cref="IsLoaded"/>.
    /// </summary>
    event EventHandler<bool> LoadedEvent;

    Task InitializeAsync();
}
