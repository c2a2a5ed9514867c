namespace CytaVex.Apps.MVVM.ViewModels.Interfaces;

/// <summary>
/// A screen from which a client can be created on the spot; the quick-add panel tells it about
/// the new client and asks it to close the panel.
/// </summary>
public interface IClientAdderViewModel
{
    Task OnClientCreatedAsync(Guid clientId);

    Task CloseAddClientView();
}
