using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;

namespace CytaVex.Apps.Module.Clients.Services;

/// <summary>
/// Module-provided editor for the core "quick add client" flow.
/// </summary>
public sealed class ClientQuickAddFactory : IClientQuickAddFactory
{
    /// <summary>
    /// Each call builds a new editor bound to the given host. Nothing is cached.
    /// </summary>
    public object Create(IClientAdderViewModel host) => new AddClientSliderViewModel(host);
}
