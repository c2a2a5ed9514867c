/*
 * Backs the documents tab of a client overview. On construction it starts loading every file the
 * files service returns for the parent view model's client id and exposes them as DocumentsList.
 * IsLoaded and LoadedEvent signal the start and end of the load.
 */
using Abp.Application.Services.Dto;
using cytaVex.Files;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using cytaVex.apps.Module.Clients.Models;
using cytaVex.apps.Module.Clients.Services.Configuration;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Printing;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using Avalonia.Controls.ApplicationLifetimes;
using cytaVex.apps.Module.Clients.Views;
using cytaVex.apps.MVVM.ViewModels.UCs.Buildings;
using cytaVex.Buildings.Dtos;

namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class ClientDocumentTabViewModel : ViewModelBase, ILazyLoaderViewModel
{
    private readonly ClientOverviewViewModel _parentVm;


    public ClientDocumentTabViewModel(ClientOverviewViewModel parentVm)
    {
        _parentVm = parentVm;
        // The load is not awaited; a failure is passed to ReactiveUI's default exception handler
        // instead of being lost with the unobserved task.
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);

    }

    public async Task InitializeAsync()
    {
        Loaded(false);
        List<cytaVex.Files.File> docs = await ApplicationServiceProvider.FilesService.GetAllFileByClient(_parentVm.Client.Dto.Id);
        // A new collection replaces the old one, so the [Reactive] setter raises a change
        // notification that bindings pick up.
        DocumentsList = new(docs);
        Loaded(true);
    }

    public bool IsLoaded { get; set; }
    public event EventHandler<bool>? LoadedEvent;

    public void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    [Reactive] public ObservableCollection<cytaVex.Files.File> DocumentsList { get; set; }
}
