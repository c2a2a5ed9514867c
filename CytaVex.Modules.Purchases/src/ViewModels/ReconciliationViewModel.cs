/*
 * Loads one server-side page of invoices from the reconciliation service, using the base class's
 * skip count, page size and current sort, and wraps each result in a row for the grid.
 * RefreshCommand and the base paging hook both run the same load, so a manual refresh keeps the
 * current page and sort. The justify command builds the panel's view model from the row's DTO and
 * opens it as sliding content. It reloads the list only when the panel hands back a view. A
 * semaphore shared with that command lets only one panel be open at a time.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Purchases;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

// Reconciliation, first stage: which invoices carry no supplier order.
// The list sorts and paginates on the server through the unattached query,
// and a row opens the justification panel; the list reloads once the panel
// returns a result.
public class ReconciliationViewModel : PagedListViewModelBase, IRoutableViewModel
{
    public IScreen? HostScreen { get; }
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    private readonly IInvoiceReconciliationAppService _reconciliation;
    // A double tap must not open the panel twice: a second call while one
    // is open is dropped.
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    [Reactive] public ObservableCollection<UnattachedInvoiceRow> Invoices { get; set; } = new();
    [Reactive] public bool HasInvoices { get; set; }
    /// <summary>What the page's grid and empty state read: whether this page holds an invoice.</summary>
    public bool HasAnyResult => HasInvoices;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<UnattachedInvoiceRow, Unit> StartJustifyCommand { get; }

    public ReconciliationViewModel(
        IInvoiceReconciliationAppService reconciliation,
        IScreen? screen = null)
    {
        _reconciliation = reconciliation;
        HostScreen = screen;

        // Both commands wrap task methods, so each command runs its method asynchronously when
        // executed.
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        StartJustifyCommand = ReactiveCommand.CreateFromTask<UnattachedInvoiceRow>(OpenJustifyAsync);

        // Columns are assigned before BeginLoading starts the first load.
        Columns = DeclareColumns();
        BeginLoading();
    }

    private static ListColumnSet DeclareColumns() =>
        new("Reconciliation", "Date", true,
            new ColumnOption("Supplier", "Supplier", true, true, true),
            new ColumnOption(nameof(UnattachedInvoiceRow.Number), "Number", true, false, false),
            new ColumnOption("Date", "Date", true, false, true),
            new ColumnOption("Status", "Status", true, false, true),
            new ColumnOption("Total", "Total", true, false, false));

    protected override Task LoadPageAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            // With no sort chosen, the request sends a null key and ascending order.
            var page = await _reconciliation.GetUnattachedPagedAsync(new PagedUnattachedRequestDto
            {
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending ?? false
            });
            // The collection is replaced rather than refilled, so [Reactive] raises one change for
            // Invoices.
            Invoices = new ObservableCollection<UnattachedInvoiceRow>(
                page.Items.Select(d => new UnattachedInvoiceRow(d)));
            HasInvoices = Invoices.Count > 0;
            // HasAnyResult is computed and has no notifier of its own, so it must be raised by
            // hand after HasInvoices changes.
            this.RaisePropertyChanged(nameof(HasAnyResult));
            // Passes the server's full match count and the number of rows actually on this page.
            UpdatePagingTotals(page.TotalCount, Invoices.Count);
        }
        catch (Exception ex)
        {
            // On failure the previous page stays in Invoices; the raw exception message is shown
            // as an alert and then used as the localization key for the inline error.
            AppLog.Error(ex, "Chargement des factures non rattachées");
            await ShowAlertAsync(ex.Message);
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private async Task OpenJustifyAsync(UnattachedInvoiceRow? row)
    {
        if (row is null) return;
        // A zero timeout returns false at once when the lock is held, so the second tap is dropped
        // rather than queued.
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            var justify = (JustifyOffMarketViewModel)ApplicationServiceProvider
                .CreateInstance(typeof(JustifyOffMarketViewModel), row.Dto);
            var view = await SlidingContentService.Instance
                .OpenSlidingContentAsync<JustifyOffMarketViewModel>((object?)justify);
            // A null result skips the reload and leaves the current page as it is.
            if (view is null) return;
            await LoadAsync();
        }
        finally
        {
            // Releasing in finally frees the lock even when building or opening the panel throws.
            _navigationLock.Release();
        }
    }
}
