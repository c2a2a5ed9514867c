/*
 * Builds the rows for a project's clients tab and opens print and payment-schedule actions on
 * them. Apartments come from the apartment service, while sold parkings and premises are reshaped
 * into the same ClientApartmentDto type and appended after them. The combined list is then
 * published as a fresh bound collection. LoadData must run before the schedule command exists,
 * because it creates that command with the project id captured. Closing the modal schedule dialog
 * triggers a full reload, so any change made there shows up in the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;
using cytaVex.Modules.Projects.Views.Project.Tabs.Apartments;
using cytaVex.Projects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;
using System.Reactive;
using Avalonia.Controls;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Configuration.Dto;
using cytaVex.Print;
using cytaVex.apps.MVVM.Services.Printing;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Clients;

public class ProjectClientTabViewModel : ViewModelBase
{
    
    public ProjectClientTabViewModel(IPrintService printService)
    {
        _printService = printService;
        // Takes ClientApartmentDto as its parameter, matching the rows the list holds.
        PrintClientCommand = ReactiveCommand.CreateFromTask<ClientApartmentDto>(async (x) =>
        {
            // Company settings are fetched on every print rather than cached, so each printout
            // uses the current values.
            CompanySettingDto compSetting =
                await ApplicationServiceProvider.ConfigurationAppService.GetComapnySetting();
            await _printService.Print(PrintTemplateType.USER_DETAILS, ModuleType.CLIENT, x, compSetting);
        });
    }
    
    
    private readonly IPrintService _printService;
    public ICommand PrintClientCommand { get; }

    /// <summary>
    /// The project id is the only criterion; the three service calls are awaited one after another
    /// before any merging starts.
    /// </summary>
    private async Task ApplyFilters(Guid projectId)
    {
        var result = await ApplicationServiceProvider.ApartmentAppService.GetClientsApartmentByProjectIdAsync(projectId);
        var parkings=await ApplicationServiceProvider.ParkingAppService.GetSolidParkingByProjectIdAsync(projectId);
        var premises=await ApplicationServiceProvider.PremiseAppService.GetSolidPremisesByClient(projectId);
        // The apartment result list itself becomes the backing list and the other rows are
        // appended to it, so the order is apartments, then parkings, then premises.
        ClientAppartmentsList = result;
        foreach (var parking in parkings)
        {
            // A parking's Id goes into PaymentId, and its Payments value fills both Price and
            // TotalAmount; IsSchedule is set to false for these rows.
            ClientAppartmentsList.Add(new ClientApartmentDto()
            {
                PaymentId = parking.Id,
                Name = parking.Name,
                ClientName = parking.Client.FullName,
                Price = parking.Payments,
                TotalAmount = parking.Payments,
                ClientId = parking.ClientId,
                ProjectId = parking.ProjectId,
                IsSchedule=false
            });
        }
        foreach (var parking in premises)
        {
            // Premise rows differ from parking rows: Price comes from TotalPrice while TotalAmount
            // comes from Payments, and Size is also carried over.
            ClientAppartmentsList.Add(new ClientApartmentDto()
            {
                PaymentId = parking.Id,
                Name = parking.Name,
                ClientName = parking.Client.FullName,
                Price = parking.TotalPrice,
                TotalAmount = parking.Payments,
                ClientId = parking.ClientId,
                ProjectId = parking.ProjectId,
                Size = parking.Size,
                IsSchedule=false
                
            });
        }
        // Assigning a new collection, rather than editing the old one, makes the Reactive setter
        // raise a change so the view rebinds to the merged rows.
        ClientsList = new ObservableCollection<ClientApartmentDto>(ClientAppartmentsList);

    }

    private List<ClientApartmentDto> ClientAppartmentsList { get; set; }
    [Reactive]
    public ObservableCollection<ClientApartmentDto> ClientsList { get; set; }
    
    /// <summary>
    /// Stays null until LoadData runs.
    /// </summary>
    public ReactiveCommand<ClientApartmentDto, Unit> ShowSchedulePaymentCommand { get; set; }
    public async Task LoadData(Guid projectId)
    {
        // Recreated on every LoadData call, so the command always uses the project id from the
        // latest load.
        ShowSchedulePaymentCommand = ReactiveCommand.CreateFromTask<ClientApartmentDto>(async (clientAppartmentDto) =>
        {
            await DoShowSchedulePaymentDialog(clientAppartmentDto, projectId);
        });
        await ApplyFilters(projectId);
    }
    
    private async Task DoShowSchedulePaymentDialog(ClientApartmentDto clientApartmentDto, Guid projectId)
    {
        var view = new ScheduleAppartment(clientApartmentDto);

        // Without a classic desktop lifetime there is no main window to own the dialog, so the
        // method returns without showing it or reloading.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        // Awaiting the dialog holds the reload below until the user closes the window.
        await view.ShowDialog<ScheduleApartmentViewModel>(desktop.MainWindow);
        await ApplyFilters(projectId);


    }

}
