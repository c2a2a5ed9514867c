/*
 * Backs the summary tab of a client overview. It fetches the parent view model's client again by
 * id through an IClientAppService taken from ABP's static IocManager and exposes it as a
 * ClientModel. It also lets the view switch the parent to another tab by index.
 */
using Abp.Dependency;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using cytaVex.Clients;
using System.Reactive;
using System.Threading.Tasks;
using Abp.Domain.Repositories;
using cytaVex.apps.Module.Clients.Models;

namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class ClientOverViewTabViewModel : ViewModelBase, ILazyLoaderViewModel
{
    private readonly IClientAppService _clientAppService;
    private readonly ClientOverviewViewModel _parentVm;
    public ClientOverViewTabViewModel(ClientOverviewViewModel parentVm)
    {
        _parentVm = parentVm;
        _clientAppService = IocManager.Instance.Resolve<IClientAppService>();
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
    }
    public async Task InitializeAsync()
    {
        Loaded(false);
        // The client is loaded fresh from the service; _parentVm.Client is read only for its id.
        Client = ClientModel.ToClientModel(await _clientAppService.GetClientByIdAsync( _parentVm.Client.Dto.Id));
        Loaded(true);
    }

    public ReactiveCommand<string, System.Reactive.Unit> OpenTabCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask<string>(OpenTab);
        }
    }

    private async Task OpenTab(string tabId)
    {
        // The string parameter must hold an integer. Convert.ToInt32 returns 0 for null and throws
        // FormatException for non-numeric text. For example, "3" sets SelectedTabIndex to 3.
        _parentVm.SelectedTabIndex = Convert.ToInt32(tabId);
    }

    public bool IsLoaded { get; set; }
    public event EventHandler<bool>? LoadedEvent;

    public void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    [Reactive] public ClientModel Client { get; set; }
}
