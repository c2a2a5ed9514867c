/*
 * Drives a dialog that reserves one apartment, premise or parking unit for a chosen client, with
 * optional co-owners who split ownership by percentage. The constructor starts an async load of
 * the short client list. That list feeds a type-ahead list of names and a filtered client list,
 * and choosing a name sets SelectedClient. Co-owner rows are added and removed through commands,
 * and each add, remove or share change re-raises the derived primary share. On save, co-owner rows
 * are validated first, then the unit's status is set to Reserved, co-owners are written,
 * statistics and audit entries follow, and the window closes only when nothing threw.
 */
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Statistics;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects;
using CytaVex.Projects.Blocs;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Users;
using Avalonia.Controls;
using Avalonia.Threading;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using EntityStatus = CytaVex.Projects.Status;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using DynamicData.Binding;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments
{
    /// <summary>
    /// A co-buyer line in the reserve dialog: pick a registered client and their ownership percentage.
    /// </summary>
    public sealed class CoBuyerRow : ReactiveObject
    {
        /// <summary>
        /// Stays null until a client is picked; BuildShares skips such rows, and saving refuses any
        /// row still without one.
        /// </summary>
        [Reactive] public SelectItemDto? Client { get; set; }
        /// <summary>
        /// Defaults to 50, so a single fresh co-owner row leaves the primary owner 50 as well.
        /// </summary>
        [Reactive] public decimal Share { get; set; } = 50m;
    }

    /// <summary>
    /// Holds the unit to reserve as an untyped Entity, and the runtime type of that object alone
    /// decides which service reserves it and which PropertyKind the co-owners are saved under.
    /// </summary>
    public class ReserveApartmentViewModel : ViewModelBase
    {
        private readonly IApartmentAppService _apartmentAppService;
        private readonly IClientAppService _clientAppService;
        private readonly IParkingAppService _parkingAppService;
        private readonly IPremiseAppService _premiseAppService;
        private readonly IUserAppService _userAppService;
        /// <summary>
        /// Writes the co-owner list; used only by SaveCoBuyersAsync.
        /// </summary>
        private readonly IUnitBuyerService _unitBuyers;

        /// <summary>
        /// Additional co-owners with their ownership percentages. Empty means a single primary owner.
        /// </summary>
        public ObservableCollection<CoBuyerRow> CoBuyers { get; } = new();

        /// <summary>
        /// Is there at least one co-owner to edit shares for?
        /// </summary>
        public bool HasCoBuyers => CoBuyers.Count > 0;

        /// <summary>
        /// Primary owner share, auto-filled from 100% minus all co-owner shares.
        /// </summary>
        public decimal PrimaryShare => Math.Max(0m, 100m - CoBuyers.Sum(r => r.Share));

        /// <summary>
        /// Text formatter for the labels.
        /// </summary>
        public string PrimaryShareText => string.Format(LanguageLocalizer.Instance["PrimaryShareFormat"], PrimaryShare.ToString("0.##"));

        /// <summary>
        /// Appends a new row and subscribes to its Share, so later edits refresh the primary share.
        /// </summary>
        public ReactiveCommand<Unit, Unit> AddCoBuyerCommand { get; }
        /// <summary>
        /// Takes the row to drop as its parameter; removing it also recomputes the primary share
        /// through RaiseShares.
        /// </summary>
        public ReactiveCommand<CoBuyerRow, Unit> RemoveCoBuyerCommand { get; }

        /// <summary>
        /// Refreshes the shares derived from the co-owner list.
        /// </summary>
        private void RaiseShares()
        {
            // These properties are computed on each read and raise no change notice of their own,
            // so bindings refresh only through these calls.
            this.RaisePropertyChanged(nameof(HasCoBuyers));
            this.RaisePropertyChanged(nameof(PrimaryShare));
            this.RaisePropertyChanged(nameof(PrimaryShareText));
        }

        /// <summary>
        /// Builds the shares list: the primary client plus one entry per valid co-owner row.
        /// </summary>
        public List<UnitBuyerShareDto> BuildShares(Guid primaryClientId)
        {
            // The primary owner always comes first with the remaining share; for example co-owner
            // rows of 30 and 25 give the list primary 45, then 30 and 25.
            var shares = new List<UnitBuyerShareDto>
            {
                new() { ClientId = primaryClientId, SharePercent = PrimaryShare }
            };
            // Rows with no client yet are left out here instead of failing.
            shares.AddRange(CoBuyers
                .Where(r => r.Client != null)
                .Select(r => new UnitBuyerShareDto { ClientId = r.Client!.Id, SharePercent = r.Share }));
            return shares;
        }

        /// <summary>
        /// Persists the co-owners of the reserved unit, if any co-owner rows were added.
        /// </summary>
        private async Task SaveCoBuyersAsync(PropertyKind kind, Guid unitId, Guid primaryClientId)
        {
            // With no co-owner rows nothing is written, so a single-owner reservation makes no
            // buyer-list call.
            if (CoBuyers.Count == 0)
            {
                return;
            }
            // Repeats the caller's check so this method also refuses incomplete rows on its own.
            if (CoBuyers.Any(r => r.Client == null))
            {
                throw new AppException("CoBuyerNeedsClient");
            }
            // The buyers list sent here includes the primary client with the remaining share, not
            // only the co-owners.
            await _unitBuyers.SetAsync(new SetUnitBuyersDto
            {
                Kind = kind,
                UnitId = unitId,
                Buyers = BuildShares(primaryClientId)
            });
        }

        public ReserveApartmentViewModel(IApartmentAppService apartmentAppService, IClientAppService clientAppService, IParkingAppService parkingAppService, IPremiseAppService premiseAppService, IUserAppService userAppService, IUnitBuyerService unitBuyers, object entity)
        {
            Entity = entity;
            _unitBuyers = unitBuyers;
            // WhenAnyValue emits the current Share at once, so RaiseShares runs on subscription
            // and again on every later edit of that row.
            AddCoBuyerCommand = ReactiveCommand.Create(() =>
            {
                var row = new CoBuyerRow();
                row.WhenAnyValue(r => r.Share).Subscribe(_ => RaiseShares());
                CoBuyers.Add(row);
                RaiseShares();
            });
            RemoveCoBuyerCommand = ReactiveCommand.Create<CoBuyerRow>(row =>
            {
                CoBuyers.Remove(row);
                RaiseShares();
            });
            _apartmentAppService = apartmentAppService;
            _clientAppService = clientAppService;
            _parkingAppService = parkingAppService;
            _premiseAppService = premiseAppService;
            _userAppService = userAppService;
            // Both commands receive the dialog Window as parameter, so they can close it or use it
            // as the owner of an alert.
            SaveButtonCommand = ReactiveCommand.Create<Window>(ReserveClientAppartment);
            CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);

            Clients = new ObservableCollection<SelectItemDto>();
            FilteredClients = new ObservableCollection<SelectItemDto>();
            ClientsList = new ObservableCollection<string>();
            // Runs fire-and-forget; the client collections stay empty until the load finishes.
            LoadData();
        }

        private string _searchclient = string.Empty;
        /// <summary>
        /// Only a real change refilters the list of names; setting the same text again does
        /// nothing.
        /// </summary>
        public string SearchClient
        {
            get => _searchclient;
            set
            {
                if (_searchclient != value)
                {
                    _searchclient = value;
                    FilterClient();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread at background priority, so the search text is read when the posted
        /// work runs, not when it was queued. Matching is a case-insensitive substring test. The
        /// first ten matches are taken before duplicate names are dropped, so clients sharing a
        /// name show once and the list may hold fewer than ten. Text that matches nothing leaves
        /// the list empty.
        /// </summary>
        private void FilterClient()
        {
            Dispatcher.UIThread.Post(() =>
            {
                ClientsList.Clear();

                if (string.IsNullOrEmpty(SearchClient))
                {
                    // HANDLE NULL INPUT
                    foreach (var client in Clients.Take(10).ToList())
                    {
                        if (!ClientsList.Any(x => x == client.Name))
                        {
                            ClientsList.Add(client.Name);
                        }
                    }
                }
                else
                {
                    var result = Clients.Where(c => c.Name?.Contains(SearchClient, StringComparison.OrdinalIgnoreCase) ?? false);
                    if (result.Any())
                    {
                        // HANDLE VALID MATCH
                        foreach (var client in result.Take(10).ToList())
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

        private string _selectedsearchclient;

        /// <summary>
        /// Picking a name from the suggestion list resolves it back to a client object through
        /// SelectClient.
        /// </summary>
        public string SelectedSearchClient
        {
            get => _selectedsearchclient;
            set
            {
                if (_selectedsearchclient != value)
                {
                    _selectedsearchclient = value;
                    SelectClient(_selectedsearchclient);
                }
            }
        }

        /// <summary>
        /// Names are compared case-insensitively, and when several clients share the name the first
        /// one is taken. Clearing SearchClient afterwards refills the suggestions with the first
        /// ten clients.
        /// </summary>
        private void SelectClient(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                var results = Clients.Where(c => c.Name?.ToLower() == Name.ToLower());

                if (results.Any())
                {
                    SelectedClient = results.FirstOrDefault();
                    SearchClient = string.Empty;
                }
            }
        }

        /// <summary>
        /// Expected to be an apartment, premise or parking DTO; the type switch in
        /// ReserveClientAppartment acts on it.
        /// </summary>
        private object Entity { get; }

        [Reactive]
        public ObservableCollection<SelectItemDto> Clients { get; set; }

        [Reactive]
        public ObservableCollection<SelectItemDto> FilteredClients { get; set; }

        [Reactive]
        public ObservableCollection<string> ClientsList { get; set; }

        [Reactive]
        public SelectItemDto SelectedClient { get; set; }

        [Reactive]
        public PaymentType SelectedPaymentType { get; set; }

        /// <summary>
        /// Lists every value of PaymentType for the picker.
        /// </summary>
        public IEnumerable<PaymentType> PaymentTypes { get; } = Enum.GetValues(typeof(PaymentType)).Cast<PaymentType>();

        public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
        public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

        public async Task OpenClient()
        {
        }

        /// <summary>
        /// Declared async void because it is started from the constructor; every failure is caught
        /// here and reported, since no caller could observe an escaped exception.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                var clients = await _clientAppService.GetShortClientsListAsync();

                // Replacing the collection raises a change notice; both filters then fill from it
                // with empty text, so the first ten clients appear.
                Clients = new ObservableCollection<SelectItemDto>(clients);
                FilterClients(string.Empty);
                FilterClient();
            }
            catch (Exception)
            {
                // Recoverable UI failure: show in-app alert instead of crashing.
                await ShowAlertAsync(this.Desktop?.MainWindow, "An error occurred while loading the clients list.");
            }
        }

        /// <summary>
        /// Closes the dialog without saving anything.
        /// </summary>
        private void CancelButton(Window window)
        {
            window.Close();
            return;
        }

        /// <summary>
        /// Shows a non-blocking alert dialog on the given owner window.
        /// </summary>
        private static async Task ShowAlertAsync(Window? owner, string message)
        {
            // With no owner window the message is dropped silently.
            if (owner is null)
            {
                return;
            }
            var dialog = new AlertWindow { DataContext = new AlertWindowViewModel(message) };
            // Completes only when the user closes the alert.
            await dialog.ShowDialog(owner);
        }

        /// <summary>
        /// The outcome is recorded in errorKind: 0 for success, 1 for an AppException, 2 for
        /// anything else. Alerts are shown after the try block, and the window closes only in the
        /// success case.
        /// </summary>
        private async void ReserveClientAppartment(Window window)
        {
            Exception? error = null;
            int errorKind = 0;
            if (SelectedClient is null)
            {
                await ShowAlertAsync(window, "Please select a client before reserving.");
                return;
            }
            try
            {
                // The co-owner rows are checked before the unit is reserved: a row with no client, a
                // buyer listed twice or no share left to the primary owner would only be refused
                // once the unit is already taken.
                if (CoBuyers.Any(r => r.Client == null)) throw new AppException("CoBuyerNeedsClient");
                // Counts distinct ids among all co-owners plus the primary client. With primary P
                // and rows A and B the count is 3, more than the 2 rows, so it passes. Rows A and
                // A, or a row naming P, bring the count down to the row count and fail.
                if (CoBuyers.Select(r => r.Client.Id).Append(SelectedClient.Id).Distinct().Count() <= CoBuyers.Count) throw new AppException("CoBuyerDuplicate");
                // PrimaryShare is clamped at zero, so co-owner shares of 60 and 50 give 0 here and
                // are refused.
                if (CoBuyers.Count > 0 && PrimaryShare <= 0) throw new AppException("CoBuyerShareInvalid");
                // If Entity is none of these three types nothing is reserved and errorKind stays
                // 0, so the window simply closes.
                switch (Entity)
                {
                    case GetApartmentDto apartment:
                        // Order matters: the unit is marked Reserved for the primary client before
                        // co-owners are written, as they must name the unit's client. If saving
                        // co-owners still throws, the status update has already been made and
                        // statistics and audit are skipped.
                        await _apartmentAppService.UpdateApartmentStatusAsync(apartment.Id, SelectedClient.Id, SelectedPaymentType, EntityStatus.Reserved);
                        await SaveCoBuyersAsync(PropertyKind.Apartment, apartment.Id, SelectedClient.Id);
                        // The apartment's project id is reached through its floor and bloc, while
                        // premise and parking carry it directly.
                        StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(apartment.Floor.Bloc.ProjectId, SelectedClient.Id));
                        _userAppService.SaveAuditLogs("Reserve Apartment", "Apartment");
                        break;
                    // Same sequence as the apartment case, using the premise service and kind.
                    case GetPremiseDto premise:
                        await _premiseAppService.UpdatePremiseStatusAsync(premise.Id, SelectedClient.Id, SelectedPaymentType, EntityStatus.Reserved);
                        await SaveCoBuyersAsync(PropertyKind.Premise, premise.Id, SelectedClient.Id);
                        StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(premise.ProjectId, SelectedClient.Id));
                        _userAppService.SaveAuditLogs("Reserve Premise", "Premise");
                        break;
                    // Same sequence again for parking.
                    case GetParkingDto parking:
                        await _parkingAppService.UpdateParkingStatusAsync(parking.Id, SelectedClient.Id, SelectedPaymentType, EntityStatus.Reserved);
                        await SaveCoBuyersAsync(PropertyKind.Parking, parking.Id, SelectedClient.Id);
                        StatisticsViewModel.Instance.OnStatisticsUpdateEvent(new StatisticsEvent(parking.ProjectId, SelectedClient.Id));
                        _userAppService.SaveAuditLogs("Reserve Parking", "Parking");
                        break;
                }
            }
            catch (AppException ex)
            {
                // Known business errors: show a friendly alert instead of crashing the app.
                error = ex;
                errorKind = 1;
            }
            catch (Exception ex)
            {
                error = ex;
                errorKind = 2;
            }
            switch (errorKind)
            {
                case 1:
                    {
                        // The message of a business error is a localization key, such as
                        // CoBuyerDuplicate, and is looked up before display.
                        var businessError = (AppException)error!;
                        var message = LanguageLocalizer.Instance[businessError.Message];
                        await ShowAlertAsync(window, message);
                        break;
                    }
                case 2:
                    // Unexpected error: show a generic alert.
                    await ShowAlertAsync(window, "An error occurred while reserving. Please try again.");
                    break;
                // Reached only when no exception occurred.
                default:
                    window.Close();
                    break;
            }
        }

        /// <summary>
        /// With empty text it lists the first ten clients and leaves the selection alone. With text
        /// it lists up to ten case-insensitive substring matches and selects the first.
        /// </summary>
        private void FilterClients(string text)
        {
            FilteredClients.Clear();

            if (string.IsNullOrEmpty(text))
            {
                foreach (var client in Clients.Take(10).ToList())
                {
                    FilteredClients.Add(client);
                }
            }
            else
            {
                var filtered = Clients
                    .Where(c => c.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                    .Take(10);

                foreach (var client in filtered.ToList())
                {
                    FilteredClients.Add(client);
                }

                if (FilteredClients.Count > 0 && !string.IsNullOrEmpty(text))
                {
                    SelectedClient = FilteredClients.FirstOrDefault();
                }
            }
        }
    }
}
