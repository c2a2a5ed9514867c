/*
 * Backs the apartments tab of a client overview. It loads the apartments linked to the parent view
 * model's client into ApartmentList. It can print one apartment with the company settings. It can
 * also open a dialog to cancel an apartment's link to the client, and reloads the list once that
 * dialog closes. Each load sets IsLoaded to false and back to true through Loaded, raising
 * LoadedEvent each time.
 */
using Avalonia.Controls.ApplicationLifetimes;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Printing;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.apps.Module.Clients.Views;
using cytaVex.Configuration.Dto;
using cytaVex.Print;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class ClientApartmentTabViewModel : ViewModelBase, ILazyLoaderViewModel
{
    public ICommand ClientPrintApartmentCommand { get; }

    private readonly IPrintService _printService;

    private readonly ClientOverviewViewModel _parentVm;
    public ClientApartmentTabViewModel(ClientOverviewViewModel parentVm, IPrintService printService)
    {
        _parentVm = parentVm;
        _printService = printService;
        OpenCancelCommand = ReactiveCommand.CreateFromTask<GetApartmentDto>(DoShowCancelApartmentDialog);
        // Started without awaiting; the continuation only passes a failed load, flattened from its
        // AggregateException, to ReactiveUI's default exception handler. Because the constructor
        // has not returned yet, Loaded(false) runs before anyone can subscribe to LoadedEvent.
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
        ClientPrintApartmentCommand = ReactiveCommand.CreateFromTask<GetApartmentDto>(async x =>
        {
            // Settings are fetched again on every print, so each print uses the current company
            // settings.
            var setting = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
            await _printService.Print(
                    PrintTemplateType.apartment_template_country_HTML,
                    ModuleType.Apartment,
                    x,
                    setting
            );
        });
    }

    private async Task DoShowCancelApartmentDialog(GetApartmentDto apartment)
    {
        CancelClientLinkingPopup clientCancelDialog = new(apartment);
        // Outside a classic desktop lifetime there is no main window to own the dialog, so the
        // method returns without showing it or reloading.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop) return;
        await clientCancelDialog.ShowDialog<CancelClientLinkingPopup>(desktop.MainWindow!);
        // Reloads whatever the dialog's outcome, since the value returned by ShowDialog is
        // discarded.
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
    }

    public async Task InitializeAsync()
    {
        // If the service call throws, Loaded(true) is never reached and IsLoaded stays false.
        Loaded(false);
        var apps = await ApplicationServiceProvider.ApartmentAppService.GetClientApartmentsAsync(_parentVm.Client.Dto.Id);
        ApartmentList = new(apps);
        Loaded(true);
    }

    public bool IsLoaded { get; set; }
    public event EventHandler<bool>? LoadedEvent;

    private void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    [Reactive] public ObservableCollection<GetApartmentDto> ApartmentList { get; set; }

    public ReactiveCommand<GetApartmentDto, System.Reactive.Unit> OpenCancelCommand { get; }
}
