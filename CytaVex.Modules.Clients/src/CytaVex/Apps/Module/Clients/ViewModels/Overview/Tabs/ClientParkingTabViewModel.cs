/*
 * Presents a client's parkings, both registered and cancelled, in pages cut from a list kept in
 * memory, and offers printing and opening a parking's detail view. LoadData merges the two service
 * results into _filtered, and Slice cuts each page from it. Choosing a row opens the "parking"
 * detail view, clears the choice and refreshes the list. The print command and the selection
 * handler share a single-slot semaphore, so a request made while the other runs is skipped.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Print.Documents;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs
{
    public class ClientParkingTabViewModel : PagedListViewModelBase
    {
        /// <summary>
        /// A zero-timeout WaitAsync makes this a try-lock: a second request returns at once instead
        /// of waiting its turn.
        /// </summary>
        private readonly SemaphoreSlim _navigationLock = new(1, 1); // PERF27
        private readonly IParkingAppService _parkingAppService;
        private readonly ClientOverviewViewModel _parentVm;

        /// <summary>
        /// Kept whole between loads, so paging only re-slices it.
        /// </summary>
        private System.Collections.Generic.List<GetParkingDto> _filtered = new(); // PERF29: every parking of the client, cancelled ones included

        public ClientParkingTabViewModel(
            IParkingAppService parkingAppService,
            ClientOverviewViewModel parentVm)
        {
            _parkingAppService = parkingAppService;
            _parentVm = parentVm;
            // Passes the parking DTO to a per-call sheet document service.
            PrintClientParkingCommand = ReactiveCommand.CreateFromTask<GetParkingDto>(async x =>
                {
                    if (!await _navigationLock.WaitAsync(0)) return; // PERF27
                    try { await ApplicationServiceProvider.CreatePerCallService<ISheetDocumentService>().OpenParkingAsync(x); }
                    finally { _navigationLock.Release(); }
                }
            );

            // Rapid selections within 100 ms collapse to the last one, and the handler then runs
            // on the UI thread.
            this.WhenAnyValue(x => x.SelectedParking)
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ =>
                {
                    if (!await _navigationLock.WaitAsync(0)) return; // PERF27 + not cleared if blocked
                    try
                    {
                        // Uses SelectedParking as it stands when the throttle fires, not the value
                        // that started the burst.
                        await ApplicationServiceProvider.ResolveService<IEntityUi>().OpenDetailAsync(new EntityRef("parking", SelectedParking!.Id));
                        SelectedParking = null;
                        // After the detail call returns, the list is reloaded between the base
                        // class's Loaded() and Loaded(true).
                        Loaded();
                        await LoadData();
                        Loaded(true);
                    }
                    finally { _navigationLock.Release(); }
                });
            // Runs after the command and the subscription exist.
            BeginLoading();
        }

        protected override async Task OnLoadAsync() => await LoadData();

        private async Task LoadData()
        {
            var parkings = await _parkingAppService.GetParkingByClientIdAsync(_parentVm.Client.Dto.Id);
            var registeredParkings = parkings;
            var cancelledParkings = await _parkingAppService.GetCancelledParkingsByClientIdAsync(_parentVm.Client.Dto.Id);
            // When cancelled parkings exist, the union with registered ones removes duplicates by
            // default equality and sorts them by Name. Otherwise the registered list keeps the
            // service's order.
            _filtered = cancelledParkings is { Count: > 0 }
                ? [.. registeredParkings.Union(cancelledParkings).OrderBy(x => x.Name)] // PERF29
                : registeredParkings.ToList();
            // A fresh load always shows page 1.
            CurrentPage = 1; Slice();
        }

        [Reactive]
        public ObservableCollection<GetParkingDto>? ParkingList { get; set; }

        public bool HasParkings => _filtered.Count > 0;

        /// <summary>
        /// No fetch is made here: each page is sliced from _filtered and the task completes
        /// immediately.
        /// </summary>
        protected override Task LoadPageAsync() { Slice(); return Task.CompletedTask; }

        private void Slice()
        {
            // Returns to page 1 when the page would start at or past the end of the list, e.g. a
            // skip of 20 over 12 parkings.
            if (CurrentPage > 1 && PageSkipCount >= _filtered.Count) CurrentPage = 1; // PERF29
            var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
            // The bound list is swapped for a new collection holding only this page.
            ParkingList = new ObservableCollection<GetParkingDto>(page);
            UpdatePagingTotals(_filtered.Count, page.Count);
            // HasParkings reads _filtered directly, so bindings learn of its change only through
            // this call.
            this.RaisePropertyChanged(nameof(HasParkings));
        }

        [Reactive]
        public GetParkingDto? SelectedParking { get; set; }
        public ICommand PrintClientParkingCommand { get; }
    }
}
