/*
 * Builds one buyer list for a programme by merging three service results: the apartment client
 * rows as returned, then each parking mapped into the same row type, then each premise that has a
 * client. LoadData stores the project id that the schedule command later reloads with, so it must
 * run before that command is used. Each load replaces the whole collection and raises HasClients
 * by hand.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Clients;

/// <summary>
/// The buyers of a programme: its sold or reserved apartments, then its parkings, then its
/// premises, one row per unit with its client, price and what is left to pay.
/// </summary>
public class ProjectClientTabViewModel : LazyLoadedViewModelBase
{
    private readonly IApartmentAppService _apartmentAppService;
    private readonly IParkingAppService _parkingAppService;
    private readonly IPremiseAppService _premiseAppService;
    /// <summary>
    /// Set by LoadData and reused by the schedule command's reload, so closing a panel refreshes
    /// the last loaded programme.
    /// </summary>
    private Guid _projectId;

    public ProjectClientTabViewModel(IApartmentAppService apartmentAppService, IParkingAppService parkingAppService,
        IPremiseAppService premiseAppService)
    {
        _apartmentAppService = apartmentAppService;
        _parkingAppService = parkingAppService;
        _premiseAppService = premiseAppService;
        // The apartment's panel holds its payment schedule; the list is read again once it is closed.
        ShowSchedulePaymentCommand = ReactiveCommand.CreateFromTask<ClientApartmentDto>(async row =>
        {
            var ui = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // A missing row, a row without an apartment id, or a user who cannot open apartments
            // ends the command with no panel and no reload.
            if (row?.ApartmentId is not { } apartmentId || !ui.CanOpen("apartment"))
                return;
            await ui.OpenDetailAsync(new EntityRef("apartment", apartmentId));
            await LoadData(_projectId);
        });
    }

    [Reactive] public ObservableCollection<ClientApartmentDto> ClientsList { get; set; } = [];

    public bool HasClients => ClientsList.Count > 0;

    public ReactiveCommand<ClientApartmentDto, Unit> ShowSchedulePaymentCommand { get; }

    public Task LoadData(Guid projectId)
    {
        _projectId = projectId;
        return WhileLoadingAsync(async () =>
        {
            // The service's list is the base, and parkings and premises are appended to it in
            // place, so apartment rows always come first.
            var rows = await _apartmentAppService.GetClientsApartmentByProjectIdAsync(projectId);
            // Parking rows leave Size unset, unlike premise rows.
            foreach (var parking in await _parkingAppService.GetSolidParkingByProjectIdAsync(projectId))
                rows.Add(new ClientApartmentDto
                {
                    PaymentId = parking.Id, Name = parking.Name, ClientName = parking.Client?.FullName,
                    Price = parking.TotalPrice, TotalAmount = parking.TotalPaymentAmount, RestOfPayment = parking.RestOfPayment,
                    ClientId = parking.ClientId, ProjectId = parking.ProjectId
                });
            // The service gives every premise of the programme: only those with a buyer are listed.
            foreach (var premise in (await _premiseAppService.GetSolidPremisesByClient(projectId)).Where(premise => premise.ClientId is not null))
                rows.Add(new ClientApartmentDto
                {
                    PaymentId = premise.Id, Name = premise.Name, ClientName = premise.Client?.FullName,
                    Price = premise.TotalPrice, TotalAmount = premise.TotalPaymentAmount, RestOfPayment = premise.RestOfPayment,
                    ClientId = premise.ClientId, ProjectId = premise.ProjectId, Size = premise.Size
                });
            // Assigning a new collection notifies the view once, rather than once per added row.
            ClientsList = new ObservableCollection<ClientApartmentDto>(rows);
            // HasClients is computed from the count and has no notification of its own.
            this.RaisePropertyChanged(nameof(HasClients));
        });
    }
}
