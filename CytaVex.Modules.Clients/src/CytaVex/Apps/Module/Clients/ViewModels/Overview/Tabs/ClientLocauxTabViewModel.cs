/*
 * Lists a client's premises, registered and cancelled together, one page at a time from an
 * in-memory list, with actions to open a premise's detail view or print its sheet. LoadData calls
 * the premise service twice and keeps the combined result in _filtered. Slice serves every page
 * from that list. Picking a row opens the detail view for the "local" entity kind and then
 * reloads. Both that and printing go through one semaphore, so overlapping requests are ignored
 * rather than run together.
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
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs
{
    public class ClientLocauxTabViewModel : PagedListViewModelBase
    {
        /// <summary>
        /// WaitAsync(0) returns false immediately when the semaphore is held, so a click made
        /// during a running print or navigation does nothing.
        /// </summary>
        private readonly SemaphoreSlim _navigationLock = new(1, 1); // PERF27
        private readonly IPremiseAppService _premiseAppService;
        private readonly ClientOverviewViewModel _parentVm;

        /// <summary>
        /// Holds the full merged list. Slice, HasPremises and the paging totals all read from it.
        /// </summary>
        private System.Collections.Generic.List<GetPremiseDto> _filtered = new(); // PERF29: every premise of the client, cancelled ones included

        public ClientLocauxTabViewModel(
            IPremiseAppService premiseAppService,
            ClientOverviewViewModel parentVm)
        {
            _premiseAppService = premiseAppService;
            _parentVm = parentVm;

            // Hands the whole premise DTO to the sheet document service, which is created fresh
            // for each call.
            PrintClientLocauxCommand = ReactiveCommand.CreateFromTask<GetPremiseDto>(async x =>
                {
                    if (!await _navigationLock.WaitAsync(0)) return; // PERF27
                    try { await ApplicationServiceProvider.CreatePerCallService<ISheetDocumentService>().OpenPremiseAsync(x); }
                    finally { _navigationLock.Release(); }
                }
            );

            // The 100 ms throttle keeps only the last selection in a quick burst. Observing on the
            // UI thread lets the handler set properties directly.
            this.WhenAnyValue(x => x.SelectedLocal)
                .WhereNotNull()
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async _ =>
                {
                    if (!await _navigationLock.WaitAsync(0)) return; // PERF27 + not cleared if blocked
                    try
                    {
                        await ApplicationServiceProvider.ResolveService<IEntityUi>().OpenDetailAsync(new EntityRef("local", SelectedLocal!.Id));
                        // Cleared only after the detail call returns. The null it sets never
                        // passes WhereNotNull.
                        SelectedLocal = null;
                        Loaded();
                        // The list is fetched again after the detail view returns.
                        await LoadData();
                        Loaded(true);
                    }
                    finally { _navigationLock.Release(); }
                });
            // Starts the load once construction has wired everything else.
            BeginLoading();

        }
        protected override async Task OnLoadAsync() => await LoadData();

        private async Task LoadData()
        {
            var locals = await _premiseAppService.GetPremisesByClient(_parentVm.Client.Dto.Id);
            var registeredPremises = locals;
            var cancelledPremises = await _premiseAppService.GetCancelledPremisesByClientIdAsync(_parentVm.Client.Dto.Id);
            // The merged result is de-duplicated by Union and ordered by Name. Without cancelled
            // premises, the registered list is copied as returned, unsorted.
            _filtered = cancelledPremises is { Count: > 0 }
                ? [.. registeredPremises.Union(cancelledPremises).OrderBy(x => x.Name)] // PERF29
                : registeredPremises.ToList();
            // Resetting to page 1 before slicing keeps a reload from landing on a page that no
            // longer exists.
            CurrentPage = 1; Slice();
        }

        [Reactive]
        public ObservableCollection<GetPremiseDto>? PremisesList { get; set; }

        public bool HasPremises => _filtered.Count > 0;

        /// <summary>
        /// Page changes are served from memory, synchronously.
        /// </summary>
        protected override Task LoadPageAsync() { Slice(); return Task.CompletedTask; }

        private void Slice()
        {
            // For example, a skip of 10 over 8 premises would give an empty page, so it falls back
            // to page 1.
            if (CurrentPage > 1 && PageSkipCount >= _filtered.Count) CurrentPage = 1;
          var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
            PremisesList = new ObservableCollection<GetPremiseDto>(page);
            // Reports the full count and the size of this page to the base class's paging state.
            UpdatePagingTotals(_filtered.Count, page.Count);
            // Raised by hand because HasPremises is derived from _filtered.
            this.RaisePropertyChanged(nameof(HasPremises));
        }

        [Reactive]
        public GetPremiseDto? SelectedLocal { get; set; }
        public ICommand PrintClientLocauxCommand { get; }
    }
}
