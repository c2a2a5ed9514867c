/*
 * Holds the state behind a cashier filter popup. Choices of dates, cashier name, project, client
 * and supplier are mirrored through reactive subscriptions into one CashierFilterLocal object, and
 * the Filter command hands that object to the owning CashierViewModel's LoadData. Project, client
 * and supplier lists come from throttled server searches. Cashier names are filtered locally from
 * a list given through SetCashierNames. Clear swaps in a fresh filter object before nulling each
 * selection, so the subscriptions write into the new object, and then reloads with null.
 */
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using CytaVex.Modules.Cashier.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.Primitives;

namespace CytaVex.Modules.Cashier.ViewModels;

/// <summary>
/// Filter popup state. Choices are written into CashierFilterLocal, which is passed to the
/// transaction tab on Filter.
/// </summary>
public class FilterCashierViewModel : ViewModelBase, IRoutableViewModel
{
    /// <summary>
    /// Every value of each enum, offered as the item sources for the cashier type, entity type and
    /// transaction type choices.
    /// </summary>
    public IEnumerable<CashierType> CashierTypes { get; } = Enum.GetValues<CashierType>();
    public IEnumerable<CashierEntityType> CashierEntityTypes { get; } = Enum.GetValues<CashierEntityType>();
    public IEnumerable<TransactionType> TransactionTypes { get; } = Enum.GetValues<TransactionType>();
    [Reactive] public CashierFilterLocal CashierFilterLocal { get; set; }

    /// <summary>
    /// The first five characters of a new GUID, so each instance gets its own short route segment.
    /// </summary>
    public string UrlPathSegment { get; } = Guid.NewGuid().ToString()[..5];

    public IScreen? HostScreen { get; }

    private readonly CashierViewModel _cashierVm;
    
    [Reactive] public DateTime? SelectedStartDate { get; set; }
    [Reactive] public DateTime? SelectedEndDate { get; set; }

    /// <summary>
    /// The full, unfiltered name list that RefreshSearchedCashierNames builds SearchedCashierNames
    /// from. It stays empty until SetCashierNames is called.
    /// </summary>
    private List<CashierNameDto> _cashierNames = new();

    public FilterCashierViewModel(CashierViewModel cashierVm)
    {
        _cashierVm = cashierVm;
        // This must be assigned before the subscriptions below. The SelectedCashierName one fires
        // on subscribe and writes into it without a null check.
        CashierFilterLocal = new CashierFilterLocal();

        // Both commands take the Popup to close as their parameter. A null popup is tolerated by
        // the ?. calls in the handlers.
        this.FilterButtonCommand = ReactiveCommand.CreateFromTask<Popup>(OnFilterClick);
        this.ClearButtonCommand = ReactiveCommand.CreateFromTask<Popup>(ClearButton);

        // WhereNotNull drops cleared dates, so setting a date back to null does not reset the
        // filter. Clear replaces the whole filter instead.
        this.WhenAnyValue(x => x.SelectedStartDate)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (CashierFilterLocal == null) return;
                
                // The ! relies on WhereNotNull having removed null values. The property is read
                // again here instead of using the emitted value.
                CashierFilterLocal.StartDate = SelectedStartDate!.Value;
            });
        
        this.WhenAnyValue(x => x.SelectedEndDate)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (CashierFilterLocal == null) return;
                CashierFilterLocal.EndDate = SelectedEndDate!.Value;
            });
        
        this.WhenAnyValue(x => x.SelectedCashierName)
            .Subscribe(selectedCashierName =>
            {
                // WhenAnyValue emits the current value when subscribed, so this runs once during
                // construction with null. That sets the flag false and the filter's name to null.
                IsThereSelectedCashierName = selectedCashierName !=
                                                   null;
                CashierFilterLocal.CashierName = selectedCashierName; 
            });


        // Waits until typing has paused for 150 ms before refiltering the list.
        // Projects, clients and suppliers are searched as the text is typed; the choice goes into
        // the filter the list is loaded with.
        SearchAs(x => x.SearchProjectText, async text => SearchedProjects = new(await ApplicationServiceProvider
            .CreatePerCallService<IProjectAppService>().SearchProjectsAsync(text)), busy => IsProjectSearching = busy);
        SearchAs(x => x.SearchClientText, async text => SearchedClients = new(await ApplicationServiceProvider
            .CreatePerCallService<IClientAppService>().GetClientsBySearchAsync(text)), busy => IsClientSearching = busy);
        SearchAs(x => x.SearchSupplierText, async text => SearchedSuppliers = new(await ApplicationServiceProvider
            .CreatePerCallService<ISupplierAppService>().GetSuppliersBySearchAsync(text)), busy => IsSupplierSearching = busy);
        // Each selection subscription keeps its IsThere flag, which the view can bind to, in step
        // with the value written into the filter. It also fires once at construction with null.
        this.WhenAnyValue(x => x.SelectedProject).Subscribe(project =>
        {
            IsThereSelectedProject = project is not null;
            CashierFilterLocal.Project = project;
        });
        this.WhenAnyValue(x => x.SelectedClient).Subscribe(client =>
        {
            IsThereSelectedClient = client is not null;
            CashierFilterLocal.Client = client;
        });
        this.WhenAnyValue(x => x.SelectedSupplier).Subscribe(supplier =>
        {
            IsThereSelectedSupplier = supplier is not null;
            CashierFilterLocal.Supplier = supplier;
        });

        // Unlike SearchAs, this lets empty text through, so clearing the box restores the full
        // name list. It waits for a 150 ms pause and refreshes on the main thread.
        this.WhenAnyValue(x => x.SearchCashierNameText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                IsCashierNameSearching = true; 
                await RefreshSearchedCashierNames(); 
                IsCashierNameSearching = false;
            });
    }

    private async Task OnFilterClick(Popup window)
    {
        // The popup closes before the reload starts, so it disappears even while LoadData is still
        // running. EndDate is not in the counted array below. For example, with a cashier type and
        // a client chosen and the other counted entries null, ActiveCount becomes 2.
        window?.Close();
        // The period counts once, when a start is chosen (the end starts at now by default).
        ActiveCount = new object?[] { CashierFilterLocal.StartDate, CashierFilterLocal.CashierType,
            CashierFilterLocal.TransactionType, CashierFilterLocal.EntityType, CashierFilterLocal.CashierName,
            CashierFilterLocal.Project, CashierFilterLocal.Client, CashierFilterLocal.Supplier }.Count(v => v is not null);
        
        // The same CashierFilterLocal instance is passed on. Later edits in the popup keep
        // changing that object until Clear replaces it.
        await _cashierVm.LoadData(CashierFilterLocal);
    }

    private async Task ClearButton(Popup window)
    {
        window?.Close();
        // Set first so the badge reads zero before the reload finishes.
        ActiveCount = 0;
        // The new filter is created before the fields are reset. The resets that reach the
        // subscriptions then write into the fresh object.
        CashierFilterLocal = new CashierFilterLocal();
        // Each null assignment triggers its subscription, which sets the matching IsThere flag
        // false and writes null into the new filter.
        SelectedCashierName = null;
        SelectedProject = null;
        SelectedClient = null;
        SelectedSupplier = null;
        // WhereNotNull drops these nulls, so the new filter keeps its own default dates and only
        // the pickers are cleared.
        SelectedStartDate = null;
        SelectedEndDate = null;
        // The empty text passes the 150 ms throttle and brings back the full name list.
        SearchCashierNameText = string.Empty;
        
        // Passing null reloads the transactions with no filter.
        await _cashierVm.LoadData(null);
    }

    /// <summary>Number of criteria applied by the last filter, shown on the filter button.</summary>
    [Reactive] public int ActiveCount { get; set; }

    public ReactiveCommand<Popup, Unit> FilterButtonCommand { get; } 
    public ReactiveCommand<Popup, Unit> ClearButtonCommand { get; } 

    [Reactive] public string SearchCashierNameText { get; set; } = String.Empty;
    [Reactive] public bool IsCashierNameSearching { get; set; }
    [Reactive] public ObservableCollection<CashierNameDto>? SearchedCashierNames { get; set; }
    [Reactive] public CashierNameDto? SelectedCashierName { get; set; }
    [Reactive] public bool IsCashierNamesPopupOpen { get; set; }
    [Reactive] public bool IsThereSelectedCashierName { get; set; }

    /// <summary>
    /// The getter builds a new command on every read, so each binding that reads it gets its own
    /// command object.
    /// </summary>
    public ReactiveCommand<CashierNameDto, Unit> SelectCashierNameCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask<CashierNameDto>(async selectedCashierName =>
            {
                // Setting the selection drives the SelectedCashierName subscription, which updates
                // the filter and the flag. Closing the popup is a separate step.
                SelectedCashierName = selectedCashierName;
                IsCashierNamesPopupOpen = false;
            });
        }
    }

    public ReactiveCommand<Unit, Unit> UnselectCashierNameCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask(async (_) =>
            {
                // This goes through the same subscription, clearing the filter's name and setting
                // IsThereSelectedCashierName false.
                SelectedCashierName = null;
            });
        }
    }

    /// <summary>
    /// Replaces the whole name list and reapplies the current search text.
    /// </summary>
    private void SearchAs(System.Linq.Expressions.Expression<Func<FilterCashierViewModel, string?>> text, Func<string, Task> search, Action<bool> busy) =>
        this.WhenAnyValue(text)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Throttle(TimeSpan.FromMilliseconds(300))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async value =>
            {
                // Blank or whitespace text is filtered out, so emptying a search box leaves the
                // last results in place. After 300 ms without a change, the trimmed text is
                // searched on the main thread. Errors go to ReactiveUI's default exception handler
                // instead of ending the subscription, and busy is reset in finally either way.
                busy(true);
                // Each search action creates its app service per call and replaces the results
                // collection. Typing " acme " searches for "acme".
                try { await search(value!.Trim()); }
                catch (Exception e) { RxApp.DefaultExceptionHandler.OnNext(e); }
                finally { busy(false); }
            });

    [Reactive] public string? SearchProjectText { get; set; }
    [Reactive] public bool IsProjectSearching { get; set; }
    [Reactive] public bool IsProjectsPopupOpen { get; set; }
    /// <summary>
    /// Starts as an empty collection and is replaced as a whole by each completed search, not
    /// updated in place.
    /// </summary>
    [Reactive] public ObservableCollection<GetProjectDto> SearchedProjects { get; set; } = [];
    [Reactive] public GetProjectDto? SelectedProject { get; set; }
    [Reactive] public bool IsThereSelectedProject { get; set; }
    /// <summary>
    /// Expression-bodied, so a new command is created on each read, just like the cashier name
    /// commands.
    /// </summary>
    public ReactiveCommand<GetProjectDto, Unit> SelectProjectCommand => ReactiveCommand.Create<GetProjectDto>(project =>
    {
        SelectedProject = project;
        IsProjectsPopupOpen = false;
    });
    /// <summary>
    /// Clearing the selection goes through the SelectedProject subscription, so the filter's
    /// Project becomes null as well.
    /// </summary>
    public ReactiveCommand<Unit, Unit> UnselectProjectCommand => ReactiveCommand.Create(() => { SelectedProject = null; });

    [Reactive] public string? SearchClientText { get; set; }
    [Reactive] public bool IsClientSearching { get; set; }
    [Reactive] public bool IsClientsPopupOpen { get; set; }
    [Reactive] public ObservableCollection<GetClientDto> SearchedClients { get; set; } = [];
    [Reactive] public GetClientDto? SelectedClient { get; set; }
    [Reactive] public bool IsThereSelectedClient { get; set; }
    public ReactiveCommand<GetClientDto, Unit> SelectClientCommand => ReactiveCommand.Create<GetClientDto>(client =>
    {
        SelectedClient = client;
        IsClientsPopupOpen = false;
    });
    public ReactiveCommand<Unit, Unit> UnselectClientCommand => ReactiveCommand.Create(() => { SelectedClient = null; });

    [Reactive] public string? SearchSupplierText { get; set; }
    [Reactive] public bool IsSupplierSearching { get; set; }
    [Reactive] public bool IsSuppliersPopupOpen { get; set; }
    [Reactive] public ObservableCollection<GetSupplierDto> SearchedSuppliers { get; set; } = [];
    [Reactive] public GetSupplierDto? SelectedSupplier { get; set; }
    [Reactive] public bool IsThereSelectedSupplier { get; set; }
    public ReactiveCommand<GetSupplierDto, Unit> SelectSupplierCommand => ReactiveCommand.Create<GetSupplierDto>(supplier =>
    {
        SelectedSupplier = supplier;
        IsSuppliersPopupOpen = false;
    });
    public ReactiveCommand<Unit, Unit> UnselectSupplierCommand => ReactiveCommand.Create(() => { SelectedSupplier = null; });

    /// <summary>
    /// The list is replaced, not merged, and the current search text is applied to it at once, so
    /// an active search stays in effect.
    /// </summary>
    public async Task SetCashierNames(List<CashierNameDto> cashierNames)
    {
        _cashierNames = cashierNames;
        await RefreshSearchedCashierNames();
    }

    private Task RefreshSearchedCashierNames()
    {
        // An empty search shows every name. Otherwise the match is a case-insensitive substring,
        // so "ma" matches "Main Desk".
        if (String.IsNullOrEmpty(SearchCashierNameText))
        {
            // The constructor copies the list, so changes to the shown collection do not touch
            // _cashierNames.
            SearchedCashierNames = new(_cashierNames);
        }
        else
        {
            // The query is run once, when the next line copies it, using the search text as it is
            // at that moment.
            var filteredCashierNames = _cashierNames.Where(p => p.Name.Contains(SearchCashierNameText, StringComparison.OrdinalIgnoreCase));
            SearchedCashierNames = new ObservableCollection<CashierNameDto>(filteredCashierNames); 
        }           
        // The work is synchronous. A completed Task is returned only so async callers can await
        // it.
        return Task.CompletedTask;
    }
}
