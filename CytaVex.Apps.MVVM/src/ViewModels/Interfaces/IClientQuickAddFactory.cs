namespace CytaVex.Apps.MVVM.ViewModels.Interfaces;

/// <summary>
/// Builds the quick-add client panel for a host screen; the clients module registers it, so
/// other modules can offer the panel without referencing that module.
/// </summary>
public interface IClientQuickAddFactory
{
    object Create(IClientAdderViewModel host);
}
