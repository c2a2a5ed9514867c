/*
 * A dialog view model lets the user pick a client and a payment type, then marks an apartment,
 * premise or parking entry as reserved for that client. The constructor wires the save and cancel
 * commands to the window they receive and starts an async load of the short client list. Typing
 * into SearchClient rebuilds ClientsList, up to ten distinct matching names, on the UI thread.
 * Choosing a name through SelectedSearchClient sets SelectedClient and clears the search. Saving
 * branches on the entity's runtime type, updates its status, raises a statistics event, writes an
 * audit log and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Abp.Dependency;
using Avalonia.Controls;
using Avalonia.Threading;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Statistics;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Projects;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Clients;
using cytaVex.Enums;
using cytaVex.Projects.Parkings.Dtos;
using cytaVex.Projects.Premises.Dtos;
using cytaVex.Projects.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments;

public class ReserveApartmentViewModel : ViewModelBase
{
    private readonly IClientAppService _clientAppService;
    public ReserveApartmentViewModel(object entity)
    {
        Entity = entity;
        _clientAppService = IocManager.Instance.Resolve<IClientAppService>();
        SaveButtonCommand = ReactiveCommand.Create<Window>(ReserveClientAppartment);
        CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        Clients = new ObservableCollection<SelectItemDto>();
        FilteredClients = new ObservableCollection<SelectItemDto>();
        ClientsList = new ObservableCollection<string>();
        // LoadData is async void, so the constructor returns before the clients arrive, and
        // Clients stays empty until the service call completes.
        LoadData();
    }
    
    #region Fields
    
    private string _searchclient;
    public string SearchClient 
    { 
        get => _searchclient;
        set
        {
            if (_searchclient != value)
            {
                _searchclient = value;
                // Filtering runs only when the text actually changes, so assigning the same value
                // again leaves ClientsList untouched.
                FilterClient();
            }
        }
    }
    
    private string _selectedsearchclient;
    public string SelectedSearchClient 
    { 
        get => _selectedsearchclient;
        set
        {
            if (_selectedsearchclient != value)
            {
                _selectedsearchclient = value;
                // SelectClient clears SearchClient on a match, which reruns FilterClient and
                // brings back the first ten names.
                SelectClient(_selectedsearchclient);
            }
        }
    }

    private void FilterClient()
    {
        // The work is posted at background priority, so the lambda reads SearchClient when it runs
        // rather than when it was posted.
        Dispatcher.UIThread.Post(()=>
        {
            ClientsList.Clear();
            if (string.IsNullOrEmpty(SearchClient))
            {
                foreach (var client in Clients.Take(10).ToList())
                {
                    // Duplicate names are skipped after Take(10), so the list can hold fewer than
                    // ten entries; if the first ten clients include two named the same, only nine
                    // names appear.
                    if (!ClientsList.Any(x => x == client.Name))
                    {
                        ClientsList.Add(client.Name);
                    }
                }
            }
            else
            {
                // Clients with a null Name never match, and the match is a case-insensitive
                // substring test, so "an" finds both "Anna" and "Dan".
                var filtered = Clients.Where(c => c.Name?.Contains(SearchClient, StringComparison.OrdinalIgnoreCase) == true);
                if (filtered.Any())
                {
                    foreach (var client in filtered.Take(10).ToList())
                    {
                        if (!ClientsList.Any(x => x == client.Name))
                        {
                            ClientsList.Add(client.Name);
                        }
                    }
                }
            }
        }, DispatcherPriority.Background);
    }
    
    private void SelectClient(string Name)
    {
        if (!string.IsNullOrEmpty(Name))
        {
            // This is a whole-name comparison ignoring case; when several clients share the name,
            // FirstOrDefault picks the first in load order.
            IEnumerable<SelectItemDto> filtered = Clients.Where(c => c.Name.ToLower() == Name.ToLower());
            if (filtered.Any())
            {
                SelectedClient = filtered.FirstOrDefault();
                SearchClient = string.Empty;
            }
        }
    }
    #endregion

    #region Properties
    
    private object Entity { get;}
    [Reactive] private ObservableCollection<SelectItemDto> Clients { get; set; }
    [Reactive] public ObservableCollection<SelectItemDto> FilteredClients { get; set; }
    
    [Reactive] public ObservableCollection<string> ClientsList { get; set; }

    [Reactive] public SelectItemDto SelectedClient { get; set; }
    [Reactive] public PaymentType SelectedPaymentType { get; set; }
    /// <summary>
    /// SelectedPaymentType starts at the enum's zero value until the user picks another entry from
    /// this list.
    /// </summary>
    public IEnumerable<PaymentType> PaymentTypes { get; } = Enum.GetValues(typeof(PaymentType)).Cast<PaymentType>();

    #endregion

    #region Commands

    public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
    public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

    #endregion

    #region Command methods

    public async Task OpenClient()
    {
    }
    
    #endregion

    #region Mehtods
    
    private async void LoadData()
    {
       var clients = await ApplicationServiceProvider.ClientAppService.GetShortClientsListAsync();
       // A new collection is assigned rather than filled, so bindings see the property change
       // instead of item-by-item additions.
       Clients = new ObservableCollection<SelectItemDto>(clients);
       // With empty text, FilteredClients gets the first ten clients and no client is
       // auto-selected.
       FilterClients(string.Empty);
       FilterClient();
    }
    private void CancelButton(Window window)
    {
        window.Close();
    }

    private async void ReserveClientAppartment(Window window)
    {
        // Without a selected client, nothing is saved and the window stays open.
        if (SelectedClient == null)
        {
            return;
        }
        // The entity's runtime type decides which service updates the status and which project id
        // goes into the statistics event.
        switch (Entity)
        {
            case GetApartmentDto apartment:
                await ApplicationServiceProvider.ApartmentAppService.UpdateApartmentStatusAsync(apartment.Id, SelectedClient.Id, SelectedPaymentType, Status.Reserved);
                // An apartment reaches its project id through its floor and bloc, while premises
                // and parkings carry it directly.
                StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(apartment.Floor.Bloc.ProjectId, SelectedClient.Id));
                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Reserve Apartment", "Apartment");
                break;
            case GetPremiseDto premise:
                await ApplicationServiceProvider.PremiseAppService.UpdatePremiseStatusAsync(premise.Id, SelectedClient.Id, SelectedPaymentType, Status.Reserved);
                StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(premise.ProjectId, SelectedClient.Id));
                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Reserve Premise", "Premise");
                break;
            case GetParkingDto parking:
                await ApplicationServiceProvider.ParkingAppService.UpdateParkingStatusAsync(parking.Id, SelectedClient.Id, SelectedPaymentType, Status.Reserved);
                StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(parking.ProjectId, SelectedClient.Id));
                ApplicationServiceProvider.UserAppService.SaveAuditLogs("Reserve Parking", "Parking");
                break;
            // An entity of any other type is not updated, but the window is still closed below.
            default:
                break;
        }
        
        // The window closes only after the awaited status update has returned.
        window.Close();
    }
    private void FilterClients(string text)
    {
        FilteredClients.Clear();

        if (string.IsNullOrEmpty(text))
        {
            // Show first 10 clients when no filter is applied
            foreach (var client in  Clients.Take(10).ToList())
            {
                FilteredClients.Add(client);
            }
        }
        else
        {
            // Filter clients based on search text
            foreach (var client in Clients
                         .Where(c => c.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
                         .Take(10).ToList())
            {
                FilteredClients.Add(client);
            }

            // Select the first matching client if there's a match and the list isn't empty
            if (FilteredClients.Count > 0 && !string.IsNullOrEmpty(text))
            {
                // Typing a filter also auto-selects the first of up to ten matches, replacing any
                // earlier selection.
                SelectedClient = FilteredClients.FirstOrDefault();
            }
        }
    }

    #endregion
}
