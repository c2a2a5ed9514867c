/*
 * Drives the purchase-order list page. Each load asks the order service for one page, filtered by
 * status and trimmed search text and sorted by the current sort, then replaces the row collection
 * and the paging totals. A change of filter returns to page one and reloads; the search first
 * waits for a 250 ms pause. Row actions open sliding editors, dialogs or detail views, and most
 * reload the list afterwards, some only when the editor returns a result. A single-slot semaphore
 * is shared by the editor, cancellation and situations actions, so a click that arrives while one
 * of them is open is dropped instead of queued.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Modularity;
using CytaVex.Purchases;
using ReactiveUI;
using Avalonia;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// The purchase-order list: filtered by status and text, paged, with the actions each order offers —
/// creating, editing, amending, sending, cancelling, allocating, printing and deleting, and opening
/// its situations, its supplier and its project.
/// </summary>
public partial class PurchaseOrdersViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IPurchaseOrderAppService _orders;
    private readonly IEntityUi _entityUi;
    private readonly ICarrierRegistry _carriers;
    /// <summary>
    /// Tried with a zero timeout in OpenEditorAsync, OpenSituationsAsync and CancelOrderAsync; the
    /// allocation, send, delete, print and detail actions never take it.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    /// <summary>A purchase-order change broadcast by anything elsewhere reloads the list.</summary>
    protected override IReadOnlyCollection<string> WatchedEntities => ["PurchaseOrder"];

    public PurchaseOrdersViewModel(IPurchaseOrderAppService orders, IEntityUi entityUi, IScreen? screen = null)
    {
        Orders = new ObservableCollection<PurchaseOrderRow>();
        SearchText = string.Empty;
        // The first option has a null status and stands for all; the list order here is the order
        // the filter shows.
        StatusOptions = new List<StatusOption>
        {
            new(null, LanguageLocalizer.Instance["All"]),
            new(PurchaseOrderStatus.Draft, LanguageLocalizer.Instance["PoStatusDraft"]),
            new(PurchaseOrderStatus.PendingApproval, LanguageLocalizer.Instance["PoStatusPendingApproval"]),
            new(PurchaseOrderStatus.Sent, LanguageLocalizer.Instance["PoStatusSent"]),
            new(PurchaseOrderStatus.InProgress, LanguageLocalizer.Instance["PoStatusInProgress"]),
            new(PurchaseOrderStatus.Settled, LanguageLocalizer.Instance["PoStatusSettled"]),
            new(PurchaseOrderStatus.Cancelled, LanguageLocalizer.Instance["PoStatusCancelled"]),
        };

        _orders = orders;
        _entityUi = entityUi;
        // Resolved from the service provider instead of being injected; OpenProjectCommand uses it
        // to turn a carrier kind into an entity type it can open.
        _carriers = ApplicationServiceProvider.ResolveService<ICarrierRegistry>();
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        NewCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        // Neither Edit nor AmendmentOf is set, so the editor starts a new order; StartFromDocument
        // is the only difference from NewCommand.
        NewFromDocumentCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null, null, fromDocument: true));
        OpenCommand = ReactiveCommand.CreateFromTask<object?>(async row =>
        {
            // The parameter is typed object? so any bound value can arrive; anything that is not a
            // row is ignored. The reload runs after every detail view closes, whatever happened
            // there.
            if (row is not PurchaseOrderRow order) return;
            await _entityUi.OpenDetailAsync(new EntityRef("purchase-order", order.Dto.Id));
            await LoadAsync();
        });
        EditCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(row => OpenEditorAsync(row));
        // The row goes in as AmendmentOf with no Edit, so the draft-only check in OpenEditorAsync
        // does not apply and a non-draft order can be amended.
        AmendCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(row => OpenEditorAsync(null, row));
        SendCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(SendAsync);
        DeleteCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(DeleteAsync);
        PrintCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(PrintAsync);
        CancelOrderCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(CancelOrderAsync);
        AllocateCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(AllocateAsync);
        OpenSituationsCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(OpenSituationsAsync);

        EvaluateCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(async row =>
        {
            if (row is null) return;
            // The evaluation view gets the order's DTO; the list is not reloaded afterwards.
            var vm = (EvaluateSupplierViewModel)ApplicationServiceProvider
                .CreateInstance(typeof(EvaluateSupplierViewModel), row.Dto);
            await SlidingContentService.Instance.OpenSlidingContentAsync<EvaluateSupplierViewModel>(vm);
        });

        OpenSupplierCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(async row =>
        {
            // Ends silently when the entity UI reports that it cannot open suppliers.
            if (row is null || !_entityUi.CanOpen("supplier")) return;
            await _entityUi.OpenDetailAsync(new EntityRef("supplier", row.Dto.SupplierId));
        });
        OpenProjectCommand = ReactiveCommand.CreateFromTask<PurchaseOrderRow>(async row =>
        {
            // The order carries its project under its carrier — the referenced type's slug.
            if (row?.Dto.CarrierType is not { } kind || row.Dto.CarrierId is not { } carrierId) return;
            // A kind the registry maps to null, or an entity type the UI cannot open, ends the
            // command without any feedback.
            var entityType = _carriers.EntityTypeOf(kind);
            if (entityType is null || !_entityUi.CanOpen(entityType)) return;
            await _entityUi.OpenDetailAsync(new EntityRef(entityType, carrierId));
        });

        // The filter's first value is the load's own; only a change reloads.
        this.WhenAnyValue(x => x.StatusFilter).Skip(1).Subscribe(status => { CurrentPage = 1; _ = LoadAsync(); });
        // This also skips the initial value. The throttle waits for 250 ms without input, so
        // typing "abc" quickly reloads once, with "abc". ObserveOn returns to the UI thread before
        // CurrentPage and the collection are touched.
        this.WhenAnyValue(x => x.SearchText).Skip(1).Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler).Subscribe(text => { CurrentPage = 1; _ = LoadAsync(); });

        Columns = DeclareColumns();
        // Loading starts only after every command, subscription and column set exists.
        BeginLoading();
    }

    public IScreen? HostScreen { get; }
    /// <summary>
    /// Each read yields a new five-character random segment, so no two reads ever return the same
    /// object.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    /// <summary>The columns the purchase-order list offers.</summary>
    private static ListColumnSet DeclareColumns() => new(
        "PurchaseOrders", defaultSortKey: "Date", defaultSortDescending: true,
        new ColumnOption("Number", "Number", true, true, true),
        new ColumnOption("Subject", "Subject", canSort: true, isMain: true),
        new ColumnOption("Supplier", "Supplier", canSort: true, isMain: true),
        new ColumnOption("Project", "Project"),
        new ColumnOption("ConstructionPhase", "ConstructionPhase"),
        new ColumnOption("Date", "Date", canSort: true, isMain: true),
        new ColumnOption("Status", "Status", canSort: true, isMain: true),
        new ColumnOption("Total", "Total"));

    /// <summary><see cref="PagedListViewModelBase"/> reloads the current page through here.</summary>
    protected override Task LoadPageAsync() => LoadAsync();

    /// <summary>
    /// Clears the last error, marks the page as loading, fetches the page, and marks it loaded on
    /// every path, after a failure too, because the catch does not rethrow.
    /// </summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            Loaded(false);
            // Whitespace-only search text is sent as null, and anything else is trimmed, so "
            // PO-12 " becomes "PO-12"; with no sort set, SortDescending is false.
            var page = await _orders.GetPagedAsync(new PagedPurchaseOrderRequestDto
            {
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending == true,
                Status = StatusFilter?.Value,
                Search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
            });
            Orders = new ObservableCollection<PurchaseOrderRow>(page.Items.Select(o => new PurchaseOrderRow(o)));
            HasOrders = Orders.Count > 0;
            // The pager uses the service's TotalCount across all pages; the second argument is
            // only the number of rows on this page.
            UpdatePagingTotals(page.TotalCount, Orders.Count);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des bons de commande");
            // The user first sees the raw exception message in an alert; that same message is then
            // used as a localizer key for the inline error.
            await ShowAlertAsync(ex.Message);
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }

        Loaded(true);
    }

    /// <summary>
    /// Opens the editor. With no row it creates one; from a row it edits a draft, or amends an order —
    /// the amendment references the row's order.
    /// </summary>
    private async Task OpenEditorAsync(PurchaseOrderRow? edit, PurchaseOrderRow? amendmentOf = null, bool fromDocument = false)
    {
        // Only a draft can be edited; a non-draft row gets an alert before the lock is even tried.
        if (edit is not null && !edit.IsDraft)
        {
            await ShowAlertAsync(LanguageLocalizer.Instance["PoSentNotEditable"]);
            return;
        }

        // A click that lands while an editor is open is dropped, so a double-click cannot open two.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            // Edit carries a draft's DTO, AmendmentOf carries the order being amended, and both
            // are null for a new order.
            var vm = (AddEditPurchaseOrderViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditPurchaseOrderViewModel), new PurchaseOrderEditorContext(Edit: edit?.Dto, AmendmentOf: amendmentOf?.Dto, StartFromDocument: fromDocument));
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditPurchaseOrderViewModel>(vm);
            // A null result means the editor closed without saving, so no reload happens; the
            // finally still releases the lock.
            if (result is null) return;

            await LoadAsync();
        }
        finally
        {
            // Runs on every exit after a successful wait, including the early return and any
            // exception, so one failed editor cannot block later clicks.
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Opens an order's situations; an order that cannot have them gets an alert instead.
    /// </summary>
    private async Task OpenSituationsAsync(PurchaseOrderRow row)
    {
        if (row is null || !row.CanHaveSituations) // Only a sent order runs its follow-up.
        {
            // A null row returns silently; only a real row that cannot have situations gets the
            // alert.
            if (row is not null) await ShowAlertAsync(LanguageLocalizer.Instance["SitNeedsSentOrder"]);
            return;
        }

        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            var vm = (SituationsViewModel)ApplicationServiceProvider.CreateInstance(typeof(SituationsViewModel), row.Dto);
            await SlidingContentService.Instance.OpenSlidingContentAsync<SituationsViewModel>(vm);
            // The situations view returns no result worth checking, so the list always reloads.
            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Opens the allocation editor for the order.
    /// </summary>
    private async Task AllocateAsync(PurchaseOrderRow row)
    {
        if (row is null || row.Dto.Status == PurchaseOrderStatus.Cancelled) return; // A cancelled order takes on no more expense.

        var vm = (AllocateOrderViewModel)ApplicationServiceProvider.CreateInstance(typeof(AllocateOrderViewModel), row.Dto);
        await SlidingContentService.Instance.OpenSlidingContentAsync<AllocateOrderViewModel>(vm);
        // Reloads whenever the allocation editor closes, whether or not anything was saved.
        await LoadAsync();
    }

    /// <summary>Opens the cancellation editor for an order that can be cancelled.</summary>
    private async Task CancelOrderAsync(PurchaseOrderRow row)
    {
        // A row that cannot be cancelled returns without an alert, unlike the situations action.
        if (row is null || !row.CanCancel)
        {
            return;
        }

        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            var vm = (CancelOrderViewModel)ApplicationServiceProvider.CreateInstance(typeof(CancelOrderViewModel), row.Dto);
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<CancelOrderViewModel>(vm);
            if (result is null) return;

            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    private async Task SendAsync(PurchaseOrderRow row)
    {
        if (row is null || !row.CanSend)
        {
            return;
        }

        // A desktop lifetime is needed for the dialog's owner window; without one, sending does
        // nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        // The send is passed as the confirmation's action, so nothing reaches the service until
        // the user confirms.
        var vm = new ConfirmationViewModel(deleteTask: async () =>
        {
            try
            {
                var sent = await _orders.SendAsync(row.Dto.Id);
                // The service returns the updated order; a PendingApproval status means the send
                // is held for approval, and the user is told so before the reload.
                if (sent.Status == PurchaseOrderStatus.PendingApproval)
                {
                    await ShowAlertAsync(LanguageLocalizer.Instance["PoSendSuspended"]);
                }
                await LoadAsync();
            }
            catch (Exception ex)
            {
                // A failed send is only alerted; the list is not reloaded.
                await ShowAlertAsync(ex.Message);
            }
        }, message: LanguageLocalizer.Instance["PurchaseOrderSendConfirm"],
            actionType: ConfirmationNature.Information,
            confirmText: LanguageLocalizer.Instance["Send"]);

        // The dialog is modal over the main window and is awaited until it closes.
        await new ConfirmationWindow { DataContext = vm }.ShowDialog(lifetime.MainWindow!);
    }

    private async Task DeleteAsync(PurchaseOrderRow row)
    {
        if (row is null || !row.CanDelete)
        {
            return;
        }

        try
        {
            // AskAsync receives the delete as a callback, and the list reloads only when it
            // returns true; the row's number fills the format's placeholder.
            if (await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["PoDeleteConfirmFormat"], row.Number), () => _orders.DeleteDraftAsync(row.Dto.Id)))
            {
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            // Catches failures from the confirmation and from the delete call alike.
            await ShowAlertAsync(ex.Message);
        }
    }

    /// <summary>
    /// Opens the order's printable document.
    /// </summary>
    private async Task PrintAsync(PurchaseOrderRow? row)
    {
        if (row is null)
        {
            return;
        }

        try
        {
            // A fresh document service is created for each print.
            var documents = ApplicationServiceProvider.CreatePerCallService<IPurchaseOrderDocumentService>();
            await documents.OpenAsync(row.Dto);
        }
        catch (Exception ex)
        {
            // The order number is logged as a structured argument, and the alert follows.
            AppLog.Error(ex, "Impression du bon de commande {Number}", row.Number);
            await ShowAlertAsync(ex.Message);
        }
    }
}
