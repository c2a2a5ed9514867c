/*
 * Shows a project's supplier links next to a purchase chain that is summed per supplier, and
 * filters and pages that chain in memory. LoadData fetches the links first and then builds the
 * chain, because building the chain reads SupplierProjects for attachments and names. Each load
 * replaces _allChainRows and calls Slice. Slice alone makes the visible page, so search, scope
 * changes and paging never call the server. Statistics events for this project, closed dialogs and
 * the refresh command all reload through LoadData. Dispose releases the event subscription and the
 * navigation semaphore.
 */
using Avalonia.Threading;
using DynamicData;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Cashiers;
using CytaVex.Carriers;
using CytaVex.Modularity;
using CytaVex.Purchases;
using CytaVex.Projects.Statistics;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Suppliers;

/// <summary>
/// Onglet Fournisseurs d'un projet : fournisseurs rattachés et chaîne d'achats agrégée par fournisseur.
/// </summary>
public class ProjectSupplierTabViewModel : PagedListViewModelBase, IDisposable
{
    /// <summary>
    /// Filters incoming StatisticsChangedEvent messages and builds every carrier reference passed
    /// to the purchase, due and cashier services.
    /// </summary>
    private readonly Guid _projectId;

    /// <summary>Souscription aux chiffres régénérés, libérée à la fermeture de l'onglet.</summary>
    private readonly IDisposable? _figuresChanged;
    /// <summary>
    /// Used only to fetch per-supplier cash spending while the chain is built.
    /// </summary>
    private readonly ICashierAppService _cashierAppService;
    private readonly IProjectStatisticsAppService _projectStatisticsAppService;
    private readonly ISupplierProjectAppService _supplierProjectAppService;

    /// <summary>
    /// Stores the services, subscribes to statistics events and wires the reactive pipelines, then
    /// starts initialization without waiting for it.
    /// </summary>
    public ProjectSupplierTabViewModel(ICashierAppService cashierAppService,
        IProjectStatisticsAppService projectStatisticsAppService,
        ISupplierProjectAppService supplierProjectAppService,
        Guid projectId)
    {
        _cashierAppService = cashierAppService;
        _projectStatisticsAppService = projectStatisticsAppService;
        _supplierProjectAppService = supplierProjectAppService;
        _projectId = projectId;
        // Can be null when the event bus cannot be resolved. The tab then refreshes only through
        // explicit actions.
        _figuresChanged = SubscribeToFigures();

        EditSupplierCommand = ReactiveCommand.CreateFromTask<GetSupplierProjectDto>(async x => await DoShowEditSupplierDialogAsync(x));

        // Skip(1) drops the value WhenAnyValue emits on subscription, so nothing is sliced during
        // construction. A scope change goes back to page 1 because the old page index may lie past
        // the end of the filtered list.
        this.WhenAnyValue(x => x.ScopeFilter)
            .Skip(1)
            .Subscribe(scope =>
            {
                CurrentPage = 1;
                Slice();
            });

        // With the 250 ms throttle, typing slices once after a pause. Throttle emits off the UI
        // thread, so ObserveOn brings Slice back to the main scheduler before it sets bound
        // properties.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
                CurrentPage = 1;
                Slice();
            });

        // Selecting a row opens its detail. WhereNotNull stops the reset to null further down from
        // starting another open.
        this.WhenAnyValue(x => x.SelectedSupplier)
            .WhereNotNull()
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                // With a zero timeout the call returns false at once while another open is
                // running, so a second selection is dropped, not queued.
                if (!await _navigationLock.WaitAsync(0))
                {
                    return;
                }
                try
                {
                    var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
                    // Reloads only when the detail view returns a non-null result.
                    if (await entityUi.OpenDetailAsync(new EntityRef("supplier-project", SelectedSupplier!.Id)) != null)
                    {
                        await LoadData();
                    }
                    // Clearing the selection lets the same row be picked again, since WhenAnyValue
                    // fires only on a change.
                    SelectedSupplier = null;
                }
                finally
                {
                    _navigationLock.Release();
                }
            });

        // Initialization is not awaited in the constructor. A failure goes, flattened, to the
        // app's exception handler, which logs it and tells the user.
        InitializeAsync().ContinueWith(t =>
        {
            if (t.Exception != null)
            {
                RxApp.DefaultExceptionHandler.OnNext(t.Exception.Flatten());
            }
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Returns null when the event bus cannot be resolved, so the constructor still finishes.
    /// </summary>
    private IDisposable? SubscribeToFigures()
    {
        IModuleEventBus eventBus;
        try
        {
            eventBus = ApplicationServiceProvider.ResolveService<IModuleEventBus>();
        }
        catch (Exception)
        {
            return null;
        }

        return eventBus.Subscribe<StatisticsChangedEvent>(changed =>
        {
            // Events about other projects are ignored.
            if (changed.ProjectId != _projectId)
            {
                return;
            }
            // The reload is posted to the UI thread because it sets bound properties. The async
            // lambda catches and logs its own exceptions, since nothing awaits it.
            Dispatcher.UIThread.Post(async () =>
            {
                try
                {
                    await LoadData();
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex, "Rafraîchissement de l'onglet Fournisseurs");
                }
            });
        });
    }

    /// <summary>
    /// The header totals show zero until the first chain load replaces them.
    /// </summary>
    [Reactive] public string ChainCommittedText { get; set; } = Money.Exact(0m);
    [Reactive] public string ChainPaidText { get; set; } = Money.Exact(0m);
    [Reactive] public string ChainRemainingText { get; set; } = Money.Exact(0m);
    [Reactive] public ObservableCollection<SupplierChainRow> ChainRows { get; set; } = [];
    [Reactive] public bool HasChainRows { get; set; }

    /// <summary>Chaîne complète du projet, toutes pages et tous filtres confondus.</summary>
    private List<SupplierChainRow> _allChainRows = [];
    /// <summary>
    /// Set by LoadAttachmentsAsync. LoadChainAsync reads it to attach links and names to chain
    /// rows.
    /// </summary>
    [Reactive] public ObservableCollection<GetSupplierProjectDto>? SupplierProjects { get; set; }
    [Reactive] public GetSupplierProjectDto? SelectedSupplier { get; set; }

    /// <summary>
    /// Starts empty, so Slice applies no text filter until the user types.
    /// </summary>
    [Reactive] public string? SearchText { get; set; } = string.Empty;
    [Reactive] public SupplierScopeOption? ScopeFilter { get; set; }

    /// <summary>Options du filtre de portée.</summary>
    public List<SupplierScopeOption> ScopeOptions { get; } =
    [
        new(SupplierScope.All, LanguageLocalizer.Instance["All"]),
        new(SupplierScope.Outstanding, LanguageLocalizer.Instance["SupplierFilterWithOutstanding"]),
        new(SupplierScope.Overdue, LanguageLocalizer.Instance["DueAgingOverdue"]),
        new(SupplierScope.WithoutOrder, LanguageLocalizer.Instance["SupplierFilterNoOrder"])
    ];

    /// <summary>
    /// Counts the active filters from 0 to 2: one for a scope other than All, one for non-blank
    /// search text.
    /// </summary>
    [Reactive] public int ActiveCount { get; private set; }

    /// <summary>Garde-fou contre les rafales d'ouvertures : une seule à la fois.</summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    /// <summary>
    /// Being expression-bodied, this property builds a new command on every read, as do the other
    /// command properties defined with =&gt;.
    /// </summary>
    public ReactiveCommand<Unit, Unit> RefreshCommand => ReactiveCommand.CreateFromTask(LoadData);

    /// <summary>
    /// ResetCommand clears both filters and slices at once. Null ScopeFilter counts as All in
    /// Slice. The property changes also reach the scope and search subscriptions, which slice
    /// again.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ResetCommand => ReactiveCommand.Create(() =>
    {
        SearchText = string.Empty;
        ScopeFilter = null;
        CurrentPage = 1;
        Slice();
    });

    /// <summary>
    /// Assigned once in the constructor. Runs the edit dialog for a supplier link.
    /// </summary>
    public ICommand EditSupplierCommand { get; }

    /// <summary>
    /// Découpe la chaîne complète selon les filtres — recherche, portée — puis la page. Jamais
    /// d'aller-retour au serveur : la liste est déjà là, on la borne.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        // The base paging logic calls this when the page changes. It only re-slices the rows
        // already loaded.
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies the scope, then the search text, then the current page to _allChainRows. It then
    /// publishes the page, the paging totals and the active-filter count.
    /// </summary>
    private void Slice()
    {
        var filtered = _allChainRows.AsEnumerable();

        // Null or All keeps every row. For example, Outstanding keeps only rows whose RemainingDue
        // is above 0.
        filtered = (ScopeFilter?.Value ?? SupplierScope.All) switch
        {
            SupplierScope.Outstanding => filtered.Where(row => row.RemainingDue > 0),
            SupplierScope.Overdue => filtered.Where(row => row.IsOverdue),
            SupplierScope.WithoutOrder => filtered.Where(row => row.OrderCount == 0),
            _ => filtered
        };

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            var text = SearchText.Trim();
            // The trimmed text matches the supplier name, trades or phases, ignoring case. For
            // example, " acme " finds "ACME Ltd".
            filtered = filtered.Where(row => row.SupplierName.Contains(text, StringComparison.OrdinalIgnoreCase)
                || row.TradesText.Contains(text, StringComparison.OrdinalIgnoreCase)
                || row.PhasesText.Contains(text, StringComparison.OrdinalIgnoreCase));
        }

        var all = filtered.ToList();
        // When filtering leaves the current page past the end, paging goes back to page 1 instead
        // of showing an empty page. Example: 25 rows, PageSize 10, page 4, skip 30 >= 25. An empty
        // result on page 1 stays as it is.
        if (CurrentPage > 1 && PageSkipCount >= all.Count)
        {
            CurrentPage = 1;
        }

        var page = all.Skip(PageSkipCount).Take(PageSize).ToList();
        // A new collection is assigned so the binding sees the replacement.
        ChainRows = new ObservableCollection<SupplierChainRow>(page);
        HasChainRows = page.Count > 0;

        // Passes the filtered total and the size of this page.
        UpdatePagingTotals(all.Count, page.Count);
        // Example: scope Overdue with search text "abc" gives 2.
        ActiveCount = ((ScopeFilter?.Value ?? SupplierScope.All) != SupplierScope.All ? 1 : 0)
            + (!string.IsNullOrWhiteSpace(SearchText) ? 1 : 0);
    }

    /// <summary>Ouvre l'échéance pointée puis recharge la chaîne.</summary>
    public ReactiveCommand<ProjectDueRow, Unit> PayDueCommand => ReactiveCommand.CreateFromTask<ProjectDueRow>(
        async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // Does nothing for a null row, a due that cannot be paid, or when the due view cannot
            // be opened.
            if (row == null || !row.CanPay || !entityUi.CanOpen("supplier-due"))
            {
                return;
            }
            await entityUi.OpenDetailAsync(new EntityRef("supplier-due", row.Dto.Id));
            // Reloads only the chain and leaves SupplierProjects as it is.
            await LoadChainAsync();
        });

    /// <summary>Pointée sur un fournisseur de la chaîne : ouvre sa fiche fournisseur.</summary>
    public ReactiveCommand<SupplierChainRow, Unit> OpenChainSupplierCommand => ReactiveCommand.CreateFromTask<SupplierChainRow>(
        async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // Does nothing for a null row or when the supplier view cannot be opened.
            if (row is null || !entityUi.CanOpen("supplier"))
            {
                return;
            }
            await entityUi.OpenDetailAsync(new EntityRef("supplier", row.SupplierId));
        });

    /// <summary>
    /// La chaîne d'achats agrégée par fournisseur : totaux des commandes, échéances et dépenses de
    /// caisse du projet, complétés des fournisseurs sans commande, le tout trié par nom.
    /// </summary>
    private async Task LoadChainAsync()
    {
        try
        {
            var purchaseOrderAppService = ApplicationServiceProvider.ResolveService<IPurchaseOrderAppService>();
            var dueAppService = ApplicationServiceProvider.ResolveService<ISupplierDueAppService>();

            // The three service calls run one after another, all scoped to the same project
            // carrier reference.
            var supplierTotals = await purchaseOrderAppService.GetCarrierSupplierTotalsAsync(
                PromotionCarrierProvider.Ref(_projectId));
            var cash = await _cashierAppService.GetSupplierSpendAsync(PromotionCarrierProvider.Ref(_projectId));
            var schedule = await dueAppService.GetScheduleAsync(null, true, PromotionCarrierProvider.Ref(_projectId), null);

            // Dues grouped per supplier and sorted by due date, ready to attach to each row as
            // ProjectDueRow items.
            var duesBySupplier = schedule.Dues
                .GroupBy(due => due.SupplierId)
                .ToDictionary(
                    group => group.Key,
                    group => (IReadOnlyList<ProjectDueRow>)group.OrderBy(due => due.DueDate).Select(due => new ProjectDueRow(due)).ToList());

            // One row per supplier with orders. Paid and RemainingDue are summed from the
            // schedule's dues. With no cash entry the text shows 0 and HasCashSpent is false.
            // Attachments and Dues are added further down.
            var fromOrders = supplierTotals.Select(totals => new SupplierChainRow
            {
                SupplierId = totals.SupplierId,
                SupplierName = totals.SupplierName,
                OrderCount = totals.OrderCount,
                Committed = totals.Committed,
                Invoiced = totals.Invoiced,
                Paid = schedule.Dues.Where(d => d.SupplierId == totals.SupplierId).Sum(d => d.PaidAmount),
                RemainingDue = schedule.Dues.Where(d => d.SupplierId == totals.SupplierId).Sum(d => d.Remaining),
                CashSpentText = Money.Exact(cash.TryGetValue(totals.SupplierId, out var spent) ? spent : 0m),
                HasCashSpent = cash.ContainsKey(totals.SupplierId)
            }).ToList();

            // Reads whatever links are currently loaded. When only the chain is reloaded, these
            // are the links from the last full load.
            var attachments = (SupplierProjects ?? [])
                .GroupBy(link => link.SupplierId)
                .ToDictionary(group => group.Key, group => (IReadOnlyList<GetSupplierProjectDto>)group.ToList());

            // Les fournisseurs sans commande (rattachés, avec échéances ou dépenses de caisse)
            // figurent aussi dans la chaîne.
            var named = attachments.ToDictionary(entry => entry.Key, entry => entry.Value.FirstOrDefault(link => link.Supplier != null)?.Supplier.Name ?? LanguageLocalizer.Instance["Supplier"]);
            // TryAdd keeps a name already taken from a link, so due names fill in only suppliers
            // with no named link.
            foreach (var r in schedule.Dues)
            {
                named.TryAdd(r.SupplierId, r.SupplierName);
            }
            // Suppliers found through links, dues or cash but missing from the order rows get a
            // row with no order figures. Example: a supplier with only cash spending gets Paid 0,
            // RemainingDue 0 and its spent amount. The query is deferred until the concat below
            // runs it.
            var dueOnlyRows = attachments.Keys.Concat(schedule.Dues.Select(due => due.SupplierId))
                .Concat(cash.Keys)
                .Distinct()
                .Where(supplier => fromOrders.All(row => row.SupplierId != supplier))
                .Select(supplier => new SupplierChainRow
                {
                    SupplierId = supplier,
                    SupplierName = named.GetValueOrDefault(supplier) ?? LanguageLocalizer.Instance["Supplier"],
                    Paid = schedule.Dues.Where(d => d.SupplierId == supplier).Sum(d => d.PaidAmount),
                    RemainingDue = schedule.Dues.Where(d => d.SupplierId == supplier).Sum(d => d.Remaining),
                    CashSpentText = Money.Exact(cash.TryGetValue(supplier, out var spent) ? spent : 0m),
                    HasCashSpent = cash.ContainsKey(supplier),
                    Attachments = attachments.GetValueOrDefault(supplier) ?? [],
                    Dues = duesBySupplier.GetValueOrDefault(supplier) ?? []
                });

            // Rebuilds the order rows with their attachments and date-sorted dues, keeping the
            // figures already computed.
            fromOrders = fromOrders.Select(row => new SupplierChainRow
            {
                SupplierId = row.SupplierId,
                SupplierName = row.SupplierName,
                OrderCount = row.OrderCount,
                Committed = row.Committed,
                Invoiced = row.Invoiced,
                Paid = row.Paid,
                RemainingDue = row.RemainingDue,
                CashSpentText = row.CashSpentText,
                HasCashSpent = row.HasCashSpent,
                Attachments = attachments.GetValueOrDefault(row.SupplierId) ?? [],
                Dues = duesBySupplier.GetValueOrDefault(row.SupplierId) ?? []
            }).ToList();

            // Committed counts only suppliers with orders, while paid and remaining cover every
            // due in the schedule, including suppliers without orders.
            ChainCommittedText = Money.Exact(supplierTotals.Sum(totals => totals.Committed));
            ChainPaidText = Money.Exact(schedule.Dues.Sum(due => due.PaidAmount));
            ChainRemainingText = Money.Exact(schedule.Dues.Sum(due => due.Remaining));

            // Sorted by name in the current culture, so order rows and rows without orders mix
            // together.
            _allChainRows = fromOrders.Concat(dueOnlyRows)
                .OrderBy(row => row.SupplierName, StringComparer.CurrentCulture)
                .ToList();

            // A fresh chain always starts on page 1.
            CurrentPage = 1;
            Slice();
        }
        catch (Exception ex)
        {
            // Failures are logged and shown, with the exception message used as a localization
            // key. The previous chain stays in place.
            AppLog.Error(ex, "Chargement de la chaîne Achats de l'onglet Fournisseurs");
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>
    /// Does nothing when the row or its SupplierId is null, or when the supplier view cannot be
    /// opened.
    /// </summary>
    public ReactiveCommand<GetSupplierProjectDto, Unit> OpenSupplierCommand => ReactiveCommand.CreateFromTask<GetSupplierProjectDto>(
        async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            var supplierId = row?.SupplierId;
            if (supplierId is null || !entityUi.CanOpen("supplier"))
            {
                return;
            }
            await entityUi.OpenDetailAsync(new EntityRef("supplier", supplierId.Value));
        });

    /// <summary>
    /// Opens the add-link panel for this project and reloads once the panel's task completes.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddSupplierCommand => ReactiveCommand.CreateFromTask(async () => {
            var factory = ApplicationServiceProvider.ResolveService<ISupplierProjectUiFactory>();
            var page = factory.CreateAddSupplierProjectLink(PromotionCarrierProvider.Ref(_projectId));
            await SlidingContentService.Instance.OpenSlidingContentAsync(page);
            await LoadData();
        });

    /// <summary>
    /// The loading flag is cleared in finally, so it resets even on failure. Links load before the
    /// chain because the chain reads them. An exception from LoadAttachmentsAsync reaches the
    /// caller, while chain errors are handled inside LoadChainAsync.
    /// </summary>
    public async Task LoadData()
    {
        Loaded(false);
        try
        {
            await LoadAttachmentsAsync();
            await LoadChainAsync();
        }
        finally
        {
            Loaded(true);
        }
    }

    /// <summary>
    /// Opens the edit panel for the given link and always reloads afterwards, whatever was done in
    /// the panel.
    /// </summary>
    private async Task DoShowEditSupplierDialogAsync(GetSupplierProjectDto? selectedSupplier)
    {
        var factory = ApplicationServiceProvider.ResolveService<ISupplierProjectUiFactory>();
        var page = factory.CreateEditSupplierProjectLink(selectedSupplier, true);
        await SlidingContentService.Instance.OpenSlidingContentAsync(page);
        await LoadData();
    }

    /// <summary>
    /// Replaces the whole link collection with the project's links.
    /// </summary>
    private async Task LoadAttachmentsAsync()
    {
        var data = await _supplierProjectAppService.GetSupplierProjectByProjectId(_projectId);
        SupplierProjects = new ObservableCollection<GetSupplierProjectDto>(data);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Stops the statistics subscription before the semaphore is released, so no reload is
        // posted after disposal.
        _figuresChanged?.Dispose();
        _navigationLock.Dispose();
    }

    /// <summary>
    /// The first load of the tab runs the same full reload as the refresh command.
    /// </summary>
    protected override Task OnLoadAsync() => LoadData();
}
