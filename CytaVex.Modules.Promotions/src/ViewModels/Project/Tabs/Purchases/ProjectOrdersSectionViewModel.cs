using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Modularity;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

/// <summary>
/// The "Bons de commande" section of the project-level Achats tab, with a
/// search + status filter. It owns its data lifecycle.
/// </summary>
public sealed class ProjectOrdersSectionViewModel : PagedListViewModelBase
{
    private readonly IPurchaseOrderAppService _orders;

    private Guid _projectId;

    public ProjectOrdersSectionViewModel(IPurchaseOrderAppService orders)
    {
        _orders = orders;

        OpenOrderCommand = ReactiveCommand.CreateFromTask<ProjectOrderRow>(async row =>
        {
            var ui = ApplicationServiceProvider.ResolveService<IEntityUi>();
            if (row == null || !ui.CanOpen("purchase-order"))
                return;

            // The second argument is passed as null here and in the supplier command.
            await ui.OpenDetailAsync(new EntityRef("purchase-order", row.Dto.Id), null);
            // The order's own editor can change reference/amounts/status, so
            // refresh once it closes rather than assuming.
            await ReloadAsync();
        });

        OpenSupplierCommand = ReactiveCommand.CreateFromTask<ProjectOrderRow>(async row =>
        {
            var ui = ApplicationServiceProvider.ResolveService<IEntityUi>();
            if (row == null || !ui.CanOpen("supplier"))
                return;

            await ui.OpenDetailAsync(new EntityRef("supplier", row.Dto.SupplierId), null);
        });

        RefreshCommand = ReactiveCommand.CreateFromTask(ReloadAsync);

        // Skip(1) drops the initial value so construction does not fire a load before LoadData has
        // set the project id.
        this.WhenAnyValue(x => x.StatusFilter)
            .Skip(1)
            .Subscribe(filter =>
            {
                // A new filter changes the result count, so paging restarts at 1; otherwise the
                // current page could lie past the new last page.
                CurrentPage = 1;

                _ = ReloadAsync();
            });

        // Throttle waits for 250 ms of quiet typing before querying, so "abc" typed quickly costs
        // one load, not three.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
                CurrentPage = 1;

                _ = ReloadAsync();
            });
    }

    [Reactive]
    public ObservableCollection<ProjectOrderRow> Orders { get; set; } = [];

    [Reactive] public bool HasOrders { get; set; }

    [Reactive] public string SearchText { get; set; } = string.Empty;

    // Status filter: null = Tous.
    [Reactive]
    public ProjectOrderStatusOption? StatusFilter { get; set; }

    public List<ProjectOrderStatusOption> StatusOptions { get; } =
    [
        new ProjectOrderStatusOption(null, LanguageLocalizer.Instance["All"]),
        new ProjectOrderStatusOption(PurchaseOrderStatus.Draft, LanguageLocalizer.Instance["PoStatusDraft"]),
        new ProjectOrderStatusOption(PurchaseOrderStatus.Submitted, LanguageLocalizer.Instance["PoStatusPendingApproval"]),
        new ProjectOrderStatusOption(PurchaseOrderStatus.Sent, LanguageLocalizer.Instance["PoStatusSent"]),
        new ProjectOrderStatusOption(PurchaseOrderStatus.InProgress, LanguageLocalizer.Instance["PoStatusInProgress"]),
        new ProjectOrderStatusOption(PurchaseOrderStatus.Settled, LanguageLocalizer.Instance["PoStatusSettled"]),
        new ProjectOrderStatusOption(PurchaseOrderStatus.Cancelled, LanguageLocalizer.Instance["PoStatusCancelled"]),
    ];

    /// <summary>Whole-project open count for the tab's section label.</summary>
    [Reactive]
    public int ActiveCount { get; private set; }

    /// <summary>Open the selected order in its own editor.</summary>
    public ReactiveCommand<ProjectOrderRow, Unit> OpenOrderCommand { get; }

    /// <summary>Open the supplier on the selected order.</summary>
    public ReactiveCommand<ProjectOrderRow, Unit> OpenSupplierCommand { get; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    /// <summary>Reset the search text and status filter.</summary>
    public ReactiveCommand<Unit, Unit> ResetCommand => ReactiveCommand.CreateFromTask(
        async () =>
        {
            // Clearing SearchText and StatusFilter also fires the two subscriptions above, so
            // their reloads can run alongside this one.
            SearchText = string.Empty;
            StatusFilter = null;
            CurrentPage = 1;
            await ReloadAsync();
        });

    protected override Task OnLoadAsync() => Task.CompletedTask;

    protected override Task LoadPageAsync() => ReloadAsync();

    /// <summary>Point this section at a project and load its orders.</summary>
    public Task LoadData(Guid projectId)
    {
        _projectId = projectId;
        CurrentPage = 1;

        return ReloadAsync();
    }

    /// <summary>
    /// Queries the current page for the current project, filter and search, then
    /// replaces the rows and counts.
    /// </summary>
    private async Task ReloadAsync()
    {
        var result = await _orders.GetPagedAsync(new PagedPurchaseOrderRequestDto
        {
            ProjectId = _projectId,
            Status = StatusFilter?.Value,
            Search = SearchText,
            SkipCount = PageSkipCount,
            MaxResultCount = PageSize,
        });
        // The per-state counts come from all of the project's orders, whatever the filter.
        var all = await _orders.GetPagedAsync(new PagedPurchaseOrderRequestDto { ProjectId = _projectId, MaxResultCount = int.MaxValue });
        var statusCounts = all.Items.GroupBy(order => order.Status).ToDictionary(group => group.Key, group => (long)group.Count());

        // A new collection is assigned rather than the old one cleared, so the view rebinds once
        // per load.
        Orders = new ObservableCollection<ProjectOrderRow>(result.Items.Select(order => new ProjectOrderRow(order)));
        HasOrders = Orders.Count != 0;

        // Each option takes its own count from StatusCounts, as returned with this query.
        foreach (var option in StatusOptions)
            option.Refresh(statusCounts);

        // The total across all pages, not the number of rows on this page.
        UpdatePagingTotals(result.TotalCount, Orders.Count);
        // The sum is over every StatusCounts entry and is cast to int, so a sum beyond int range
        // would overflow.
        ActiveCount = (int)statusCounts.Sum(count => count.Value);
    }
}
