/*
 * Shows a client's apartments, both registered and cancelled, as a paged list held in memory, and
 * lets the user open an apartment's detail view or print its sheet. LoadData fetches both sets
 * from the apartment service and stores them in _filtered. Slice then cuts the current page from
 * that list, so changing pages never calls the server again. Selecting a row opens the detail
 * view, then clears the selection and reloads the list. Printing and opening share one lock, so
 * only one of them runs at a time.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CytaVex.Apartments;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs
{
    public class ClientApartmentTabViewModel : PagedListViewModelBase
    {
        /// <summary>
        /// Taken with WaitAsync(0), a zero timeout, so a print or open request made while another
        /// is running is dropped at once instead of queued.
        /// </summary>
        private readonly SemaphoreSlim _navigationLock = new(1, 1); // PERF27
        private readonly IApartmentAppService _apartmentAppService;
        private readonly ClientOverviewViewModel _parentVm;

        /// <summary>
        /// Source for every page. It is replaced whole on each load and read by Slice and
        /// HasApartments.
        /// </summary>
        private System.Collections.Generic.List<GetApartmentDto> _filtered = new(); // PERF29: every apartment of the client, cancelled ones included

        public ClientApartmentTabViewModel(
            IApartmentAppService apartmentAppService,
            ClientOverviewViewModel parentVm)
        {
            _apartmentAppService = apartmentAppService;
            _parentVm = parentVm;
            ClientPrintApartmentCommand = ReactiveCommand.CreateFromTask<GetApartmentDto>(async x =>
            {
                if (!await _navigationLock.WaitAsync(0)) return; // PERF27
                try
                {
                    await ApplicationServiceProvider.CreatePerCallService<IApartmentFicheDocumentService>()
                        .OpenAsync(x.Id);
                }
                finally { _navigationLock.Release(); }
            });

            // Selections are throttled by 100 ms and moved to the UI thread. Setting the selection
            // back to null afterwards is filtered out by WhereNotNull, so clearing it does not
            // start another navigation.
            this.WhenAnyValue(x => x.SelectedApartment)
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ =>
                {
                    if (!await _navigationLock.WaitAsync(0)) return; // PERF27 + not cleared if blocked
                    try
                    {
                        // Reads the property rather than the emitted value, so it opens whatever
                        // is selected when the throttle fires.
                        await ApplicationServiceProvider.ResolveService<IEntityUi>().OpenDetailAsync(new EntityRef("apartment", SelectedApartment!.Id));
                        SelectedApartment = null;
                        // Once OpenDetailAsync completes, the reload is bracketed by the base
                        // class's Loaded() and Loaded(true).
                        Loaded();
                        await LoadData();
                        Loaded(true);
                    }
                    finally { _navigationLock.Release(); }
                });
            // Called last, after the command and the selection pipeline are wired.
            BeginLoading();
        }

        protected override async Task OnLoadAsync() => await LoadData();

        private async Task LoadData()
        {
            var apartments = await _apartmentAppService.GetClientApartmentsAsync(_parentVm.Client.Dto.Id);
            var registeredApartments = apartments;
            var cancelledApartments = await _apartmentAppService.GetCancelledApartmentsByClientIdAsync(_parentVm.Client.Dto.Id);
            // Union drops duplicates by the DTO's default equality, and the merged list is sorted
            // by Name. With no cancelled apartments, the registered list keeps the order the
            // service returned.
            _filtered = cancelledApartments is { Count: > 0 }
                ? [.. registeredApartments.Union(cancelledApartments).OrderBy(x => x.Name)] // PERF29
                : registeredApartments.ToList();
            // Every reload starts back on the first page.
            CurrentPage = 1; Slice();
        }

        [Reactive]
        public ObservableCollection<GetApartmentDto>? ApartmentList { get; set; }
        public bool HasApartments => _filtered.Count > 0;

        /// <summary>
        /// Paging needs no server call: the page is cut from _filtered and the returned task is
        /// already complete.
        /// </summary>
        protected override Task LoadPageAsync() { Slice(); return Task.CompletedTask; }

        private void Slice()
        {
            // Handles a page that now starts past the end of the list by going back to page 1,
            // e.g. a skip of 20 after a reload left 15 items.
            if (CurrentPage > 1 && PageSkipCount >= _filtered.Count) CurrentPage = 1;
            var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
            // A new collection replaces the bound one instead of being edited in place.
            ApartmentList = new ObservableCollection<GetApartmentDto>(page);
            UpdatePagingTotals(_filtered.Count, page.Count);
            // HasApartments is computed from _filtered and has no notifying setter, so its change
            // is raised here.
            this.RaisePropertyChanged(nameof(HasApartments));
        }

        [Reactive]
        public GetApartmentDto? SelectedApartment { get; set; }
        public ICommand ClientPrintApartmentCommand { get; }
    }
}
