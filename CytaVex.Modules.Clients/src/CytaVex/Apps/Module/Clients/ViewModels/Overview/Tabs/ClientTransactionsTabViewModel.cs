/*
 * Client overview tab that loads the parent client's cashier transactions once by its Id and looks
 * up each distinct project they reference to fill the project filter. Filtering, sorting and
 * paging then run in memory. OnLoadAsync fills _transactions and Projects, then calls
 * ApplyFilters. ApplyFilters builds _filtered, newest first, returns to page 1 and calls Slice.
 * LoadPageAsync only re-slices _filtered and fetches nothing. Incoming and outgoing totals cover
 * the whole filtered set, not just the current page.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia.Media;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Parkings.Dtos;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs
{
    public class ClientTransactionsTabViewModel : PagedListViewModelBase
    {
        private readonly IClientAppService _clientAppService;
        private readonly IProjectAppService _projectAppService;
        private readonly ClientOverviewViewModel _parentVm;

        public ClientTransactionsTabViewModel(
            IClientAppService clientAppService,
            IProjectAppService projectAppService,
            ClientOverviewViewModel parentVm)
        {
            _clientAppService = clientAppService;
            _projectAppService = projectAppService;
            _parentVm = parentVm;
            BeginLoading();
        }

        /// <summary>
        /// Unfiltered list for the client. ApplyFilters always starts from it, so a new filter
        /// replaces the previous one instead of narrowing it further.
        /// </summary>
        private List<GetCashierDto> _transactions { get; set; }

        [Reactive]
        public ObservableCollection<GetCashierDto> Transactions { get; set; }

        [Reactive] public decimal TotalIncomingPayments { get; set; }
        [Reactive] public decimal TotalOutgoingPayments { get; set; }
        [Reactive] public List<GetApartmentDto>? Apartments { get; set; }
        [Reactive] public List<GetParkingDto>? Parkings { get; set; }
        [Reactive] public List<GetPremiseDto>? Premises { get; set; }
        [Reactive] public List<GetProjectDto>? Projects { get; set; }
        [Reactive] public GetProjectDto? SelectedFilterProject { get; set; }
        [Reactive] public CashierPropertyType? SelectedFilterPropertyType { get; set; }

        public IEnumerable<CashierPropertyType> PropertyTypes { get; set; } = Enum.GetValues<CashierPropertyType>();

        private List<GetCashierDto> _filtered = [];

        protected override async Task OnLoadAsync()
        {
            _transactions = await _clientAppService.GetCashiersByClientIdAsync(_parentVm.Id);

            // Keeps each distinct project id that has a value; for example, ids A, A, null, B give
            // [A, B].
            var projectIdsQuery = _transactions
                .Where(t => t.ProjectId.HasValue)
                .Select(t => t.ProjectId)
                .Distinct()
                .Where(static id => id.HasValue)
                .ToList();

            // The lookups run one after another, as the service's database context takes one query
            // at a time. If any one of them throws, the load fails.
            var projects = new List<GetProjectDto>();
            // id!.Value cannot throw here, because the query kept only ids that have a value.
            foreach (var id in projectIdsQuery)
                projects.Add(await _projectAppService.GetProjectByIdWithBasicProperties(id!.Value));

            // Null lookup results are dropped, so the filter list shows only projects that were
            // found.
            Projects = projects.Where(static p => p != null).ToList();

            await ApplyFilters();
        }

        /// <summary>
        /// Counts the filtered set, not the current page. It is a computed property, so Slice
        /// raises its change notification by hand.
        /// </summary>
        public bool HasTransactions => _filtered.Count > 0;

        protected override Task LoadPageAsync()
        {
            Slice();
            return Task.CompletedTask;
        }

        private void Slice()
        {
            // Guards against a page past the end of the data. For example, if PageSkipCount is 20
            // but filtering left only 15 items, it returns to page 1 instead of showing an empty
            // page.
            if (CurrentPage > 1 && PageSkipCount >= _filtered.Count)
                CurrentPage = 1;

            var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
            Transactions = new ObservableCollection<GetCashierDto>(page);
            UpdatePagingTotals(_filtered.Count, page.Count);
            this.RaisePropertyChanged(nameof(HasTransactions));
        }

        [Reactive]
        public int ActiveCount { get; private set; }

        public ReactiveCommand<Unit, Unit> FilterCommand =>
            ReactiveCommand.CreateFromTask(async () =>
            {
                await ApplyFilters();
            });

        public ReactiveCommand<Unit, Unit> ResetCommand =>
            ReactiveCommand.CreateFromTask(async () =>
            {
                ActiveCount = 0;
                SelectedFilterProject = null;
                SelectedFilterPropertyType = null;
                await ApplyFilters();
            });

        private async Task ApplyFilters()
        {
            var query = _transactions.AsEnumerable();

            // Filters combine with AND, and a null selection leaves that field unfiltered.
            if (SelectedFilterProject != null)
                query = query.Where(t => t.ProjectId == SelectedFilterProject.Id);

            if (SelectedFilterPropertyType.HasValue)
                query = query.Where(t => t.PropertyType == SelectedFilterPropertyType.Value);

            // Going back to page 1 keeps a narrower result from being shown at a page number it no
            // longer reaches.
            _filtered = query.OrderByDescending(t => t.Date).ToList();
            CurrentPage = 1;
            Slice();

            // Sums Encaissement and Revenue rows that are not removed, and a null Amount counts as
            // 0; for example, amounts 100, null and 50 give 150.
            TotalIncomingPayments = _filtered
                .Where(t => t is { IsRemoved: false, TransactionType:
                            TransactionType.Encaissement or TransactionType.Revenue })
                .Sum(t => t.Amount ?? 0);

            // Same rules as the incoming total, applied to Appel_aux_fonds_recu and Faible_depense
            // rows.
            TotalOutgoingPayments = _filtered
                .Where(t => t is { IsRemoved: false, TransactionType:
                            TransactionType.Appel_aux_fonds_recu or TransactionType.Faible_depense })
                .Sum(t => t.Amount ?? 0);
        }
    }
}
