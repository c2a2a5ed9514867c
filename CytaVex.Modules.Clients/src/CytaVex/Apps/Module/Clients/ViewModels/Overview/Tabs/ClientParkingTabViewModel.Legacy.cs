/*
 * Backs the parking tab of a client overview. It loads the parking entries linked to the parent
 * view model's client into ParkingList. It can print one entry with the company settings through
 * the stationnement template. It can also open a dialog to cancel a parking entry's link to the
 * client, and reloads the list once that dialog closes. IsLoaded and LoadedEvent mark the start
 * and end of each load.
 */
using Avalonia.Controls.ApplicationLifetimes;
using cytaVex.apps.Module.Clients.Views;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Printing;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.Configuration.Dto;
using cytaVex.Print;
using cytaVex.Projects.Parkings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class ClientParkingTabViewModel : ViewModelBase, ILazyLoaderViewModel
{
    public ICommand PrintClientParkingCommand { get; }
    
    private readonly IPrintService _printService;

    private readonly ClientOverviewViewModel _parentVm;
    public ClientParkingTabViewModel(ClientOverviewViewModel parentVm, IPrintService printService)
    {
        _parentVm = parentVm;
        OpenCancelCommand = ReactiveCommand.CreateFromTask<GetParkingDto>(DoShowCancelParkingDialog);
        // Launched from the constructor without awaiting; any fault is flattened and passed to
        // ReactiveUI's default exception handler.
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
        // The print lambda below reads this field at execution time, so assigning it after the
        // load has started is enough.
        _printService = printService;
        PrintClientParkingCommand = ReactiveCommand.CreateFromTask<GetParkingDto>(async x =>
        {
            var setting = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
            await _printService.Print(
                    PrintTemplateType.stationnement_template_country_HTML,
                    ModuleType.Stationnement,
                    x,
                    setting
            );
        });
    }


    public async Task InitializeAsync()
    {
        Loaded(false);
        var pkgs = await ApplicationServiceProvider.ParkingAppService.GetParkingByClientIdAsync(_parentVm.Client.Dto.Id);
        ParkingList = new ObservableCollection<GetParkingDto>(pkgs);
        // Not reached when the fetch throws, leaving IsLoaded false.
        Loaded(true);
    }

    private async Task DoShowCancelParkingDialog(GetParkingDto parking)
    {
        CancelClientLinkingPopup clientCancelDialog = new(parking);
        // Without a classic desktop lifetime the dialog has no owner window, so neither the dialog
        // nor the reload happens.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop) return;
        await clientCancelDialog.ShowDialog<CancelClientLinkingPopup>(desktop.MainWindow!);
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
    }

    public bool IsLoaded { get; set; }
    public event EventHandler<bool>? LoadedEvent;

    private void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    [Reactive] public ObservableCollection<GetParkingDto> ParkingList { get; set; }

    public ReactiveCommand<GetParkingDto, System.Reactive.Unit> OpenCancelCommand { get; }
}
