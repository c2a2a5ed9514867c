/*
 * Backs the premises tab of a client overview, in the same way as the apartment and parking tabs.
 * It loads the premises linked to the parent view model's client into PremisesList. It can print a
 * single premise with the company settings. It can also show a dialog to cancel a premise's link
 * to the client, after which the list is loaded again. IsLoaded and LoadedEvent report the start
 * and end of each load.
 */
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.apps.MVVM.ViewModels.Interfaces;
using cytaVex.Projects.Premises.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using cytaVex.apps.Module.Clients.Views;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Printing;
using Avalonia.Controls.ApplicationLifetimes;
using System.Windows.Input;
using cytaVex.Configuration.Dto;
using cytaVex.Print;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;

public class ClientLocauxTabViewModel : ViewModelBase, ILazyLoaderViewModel
{
    public ClientLocauxTabViewModel(ClientOverviewViewModel parentVm, IPrintService printService)
    {
        _parentVm = parentVm;
        OpenCancelCommand = ReactiveCommand.CreateFromTask<GetPremiseDto>(DoShowCancelPremiseDialog);
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
        // The print lambda reads this field only when the command executes, not when the command
        // is created, so assigning it after the load has started still reaches every print.
        _printService = printService;
        PrintClientLocauxCommand = ReactiveCommand.CreateFromTask<GetPremiseDto>(async x =>
        {
            var setting = await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
            await _printService.Print(
                    PrintTemplateType.premise_template_country_HTML,
                    ModuleType.Premise,
                    x,
                    setting
            );
        });
    }

    public async Task InitializeAsync()
    {
        // Set before the first await while the constructor is still running, so this first
        // notification reaches no subscriber. If the service call throws, IsLoaded stays false.
        Loaded(false);
        var pptr = await ApplicationServiceProvider.PremiseAppService.GetPremisesByClient(_parentVm.Client.Dto.Id);
        PremisesList = new(pptr);
        Loaded(true);
    }

    private async Task DoShowCancelPremiseDialog(GetPremiseDto premise)
    {
        CancelClientLinkingPopup clientCancelDialog = new(premise);
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop) return;
        // The dialog's result is ignored; once the dialog closes the premises are fetched again,
        // so the list reflects whatever the dialog changed.
        await clientCancelDialog.ShowDialog<CancelClientLinkingViewModel>(desktop.MainWindow!);
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
        }, TaskScheduler.Default);
    }

    public bool IsLoaded { get; set; }
    public event EventHandler<bool>? LoadedEvent;

    public void Loaded(bool isLoaded)
    {
        IsLoaded = isLoaded;
        LoadedEvent?.Invoke(this, IsLoaded);
    }

    [Reactive] public ObservableCollection<GetPremiseDto> PremisesList { get; set; }

    public ReactiveCommand<GetPremiseDto, System.Reactive.Unit> OpenCancelCommand { get; }

    private readonly ClientOverviewViewModel _parentVm;

    public ICommand PrintClientLocauxCommand { get; }
    
    private readonly IPrintService _printService;

}
