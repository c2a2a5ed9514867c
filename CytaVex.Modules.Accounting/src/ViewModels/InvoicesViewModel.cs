/*
 * Backs the paged invoice list for one year and one direction (sales or purchases), with search, a
 * status filter, per-row actions and year totals. The constructor wires the reactive pipeline: the
 * selected tab key sets ShowPurchases, and changes to ShowPurchases, Year, SearchText or
 * SelectedStatus go back to page 1 and call LoadAsync. LoadAsync fetches the page, then the
 * purchase payable dues, the per-direction counts and the year totals, and drops results from any
 * load that a newer one has superseded. Most row actions open a panel, a detail view or a
 * confirmation dialog and then reload. OpenAsync and OpenEditorAsync share _navigationLock, so a
 * second open attempt made while one is in progress is dropped.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DynamicData;
using DynamicData.Binding;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Modularity;
using CytaVex.Print.Documents;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using IScreen = ReactiveUI.IScreen;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Vue liste des factures (pagination côté serveur) : ventes et achats par exercice,
/// recherche, filtre d'état, émission, avoir, impression et
/// bilan TTC / TVA / en attente de l'exercice.
/// </summary>
public class InvoicesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IClientAppService _clients;
    private readonly IInvoiceDocumentService _documents;
    private readonly IInvoiceAppService _invoices;
    private readonly ISupplierAppService _suppliers;
    private readonly IInvoiceReconciliationAppService _reconciliation;
    /// <summary>
    /// One slot, taken with WaitAsync(0): a click that arrives while a detail view or editor is
    /// open returns at once instead of queuing a second navigation.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// Each LoadAsync increments this and keeps its own copy. For example, if load 3 is awaiting
    /// the server when load 4 starts, load 3 sees 3 != 4 when it resumes and writes nothing.
    /// </summary>
    private int _loadVersion;
    /// <summary>
    /// The keys of the two direction tabs, and the values SelectedDirection is compared against.
    /// </summary>
    private const string SalesKey = "sales";
    private const string PurchasesKey = "purchases";

    protected override IReadOnlyCollection<string> WatchedEntities => ["Invoice"];

    public InvoicesViewModel(
        IInvoiceAppService invoices,
        IInvoiceDocumentService documents,
        IClientAppService clients,
        ISupplierAppService suppliers,
        IInvoiceReconciliationAppService reconciliation,
        IScreen? screen = null)
    {
        // WhenAnyValue emits the current value on subscription, and Skip(1) below drops that
        // emission, so these initial assignments never start a load through the subscriptions.
        Year = DateTime.Today.Year;
        SelectedDirection = SalesKey;

        Invoices = [];
        SearchText = string.Empty;

        // The first option carries a null status, which LoadAsync sends as "no status filter".
        // Each enum value then gets a label looked up under the key "Invoice" plus its name.
        StatusOptions = [new InvoiceStatusOption(null, LanguageLocalizer.Instance["InvoiceStatusAll"]),
            .. Enum.GetValues<InvoiceStatus>().Select(s =>
                new InvoiceStatusOption(s, LanguageLocalizer.Instance["Invoice" + s]))];

        EditorError = string.Empty;

        _invoices = invoices;
        _documents = documents;
        _clients = clients;
        _suppliers = suppliers;
        _reconciliation = reconciliation;
        HostScreen = screen;

        Directions =
        [
            new CytaVex.Apps.MVVM.Controls.SegmentedTabItem(SalesKey) { Text = LanguageLocalizer.Instance["SalesInvoices"] },
            new CytaVex.Apps.MVVM.Controls.SegmentedTabItem(PurchasesKey) { Text = LanguageLocalizer.Instance["PurchaseInvoices"] }
        ];

        // Only the purchases key yields true; any other key, null included, shows sales.
        this.WhenAnyValue(x => x.SelectedDirection)
            .Subscribe(key => ShowPurchases = key == PurchasesKey);

        // Switching direction returns to page 1, because the old page index may not exist in the
        // other list. The task from LoadAsync is discarded, and its own catch handles failures.
        this.WhenAnyValue(x => x.ShowPurchases)
            .Skip(1)
            .Subscribe(direction =>
            {
                CurrentPage = 1;
                LoadAsync();
            });

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // Choosing the first ("all") option fires the SelectedStatus subscription, which reloads;
        // nothing happens if it is already selected, since [Reactive] setters notify only on
        // change.
        ResetFiltersCommand = ReactiveCommand.Create(() => { SelectedStatus = StatusOptions.FirstOrDefault()!; });
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        NewCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        AiImportCommand = ReactiveCommand.CreateFromTask(OpenAiImportAsync);
        OpenCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(OpenAsync);
        EditCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(row => OpenEditorAsync(row));
        IssueCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(IssueAsync);
        CreditCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(CreditAsync);
        DeleteCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(DeleteAsync);
        PrintCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(PrintAsync);
        // A due id is only filled in for purchase loads, so this does nothing on sales rows. After
        // the supplier due view closes, the list reloads to pick up any settlement.
        SettleCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(async row =>
        {
            if (row?.PayableDueId is not { } dueId || !row.CanSettle) return;
            var uiNav = ApplicationServiceProvider.ResolveService<IEntityUi>();
            if (!uiNav.CanOpen("supplier-due")) return;

            await uiNav.OpenDetailAsync(new EntityRef("supplier-due", dueId));
            await LoadAsync();
        });
        SituationsCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(async row =>
        {
            if (row is null || !row.CanShowSituations) return;

            // The panel title is the invoice number, falling back to the client name when the
            // number is blank or whitespace.
            var viewModel = (InvoiceSituationsViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(InvoiceSituationsViewModel),
                new InvoiceSituationsContext(row.Dto.Id,
                    string.IsNullOrWhiteSpace(row.Dto.Number) ? row.ClientName : row.Dto.Number,
                    row.Dto.TotalInclTax));
            await SlidingContentService.Instance.OpenSlidingContentAsync<InvoiceSituationsViewModel>(viewModel);
        });
        OpenOrderCommand = ReactiveCommand.CreateFromTask<InvoiceRow>(async row =>
        {
            var uiNav = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // Does nothing when the row has no purchase order or the purchase-order view cannot be
            // opened.
            if (row?.Dto.PurchaseOrderId is not { } orderId || !uiNav.CanOpen("purchase-order")) return;

            await uiNav.OpenDetailAsync(new EntityRef("purchase-order", orderId));
            await LoadAsync();
        });
        // Each step fires the Year subscription below, which resets to page 1 and reloads.
        PreviousYearCommand = ReactiveCommand.Create(() => { Year--; });
        NextYearCommand = ReactiveCommand.Create(() => { Year++; });

        this.WhenAnyValue(x => x.Year).Skip(1).Subscribe(_ =>
        {
            CurrentPage = 1;
            LoadAsync();
        });
        // Throttle reloads only after 250 ms without a keystroke. It emits on a timer scheduler,
        // so ObserveOn returns to the UI thread before LoadAsync sets bound properties.
        this.WhenAnyValue(x => x.SearchText).Skip(1).Throttle(TimeSpan.FromMilliseconds(250)).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                CurrentPage = 1;
                LoadAsync();
            });
        this.WhenAnyValue(x => x.SelectedStatus).Skip(1).Subscribe(_ =>
        {
            CurrentPage = 1;
            // ActiveFilterCount is raised by hand here, because nothing else notifies it when the
            // status changes.
            this.RaisePropertyChanged(nameof(ActiveFilterCount));
            LoadAsync();
        });

        Columns = DeclareColumns();

        BeginLoading();
    }

    protected override Task ReportLoadFailureAsync(Exception exception)
    {
        // Logs the full exception and shows only its message in the load error area.
        AppLog.Error(exception, "Invoices initialization failed");
        DisplayLoadError(exception.Message);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Page or sort changes coming from the base class reuse LoadAsync, so they keep the current
    /// year, direction, search and status.
    /// </summary>
    protected override Task LoadPageAsync() => LoadAsync();

    public IScreen? HostScreen { get; }
    /// <summary>
    /// A fresh random five-character segment on every read, so two reads never have to match.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    // Exercice et direction
    [Reactive] public int Year { get; set; }
    [Reactive] public bool ShowPurchases { get; set; }
    public bool ShowSales => !ShowPurchases;
    public ObservableCollection<CytaVex.Apps.MVVM.Controls.SegmentedTabItem> Directions { get; }

    [Reactive] public string SelectedDirection { get; set; } = null!;

    [Reactive] public int SalesCount { get; set; }
    [Reactive] public int PurchasesCount { get; set; }

    /// <summary>
    /// These tab labels are computed properties with no change notification; LoadAsync copies them
    /// into the Directions items after updating the counts.
    /// </summary>
    public string SalesTabText => $"{LanguageLocalizer.Instance["SalesInvoices"]} ({SalesCount})";

    public string PurchasesTabText => $"{LanguageLocalizer.Instance["PurchaseInvoices"]} ({PurchasesCount})";

    /// <summary>
    /// Purchases show deductible VAT and sales show collected VAT; LoadAsync raises this after the
    /// totals arrive.
    /// </summary>
    public string YearTaxLabel => LanguageLocalizer.Instance[ShowPurchases ? "VatDeductible" : "VatCollected"];

    // Liste
    [Reactive] public ObservableCollection<InvoiceRow> Invoices { get; set; } = null!;
    [Reactive] public bool HasInvoices { get; set; }
    [Reactive] public string SearchText { get; set; } = null!;

    public List<InvoiceStatusOption> StatusOptions { get; }
    [Reactive] public InvoiceStatusOption SelectedStatus { get; set; } = null!;

    // Bilan de l'exercice
    [Reactive] public decimal YearTotal { get; set; }
    [Reactive] public decimal YearTax { get; set; }
    [Reactive] public decimal YearOutstanding { get; set; }

    private static ListColumnSet DeclareColumns()
    {
        return new ListColumnSet("Invoices", "Date", true,
        [
            new ColumnOption("Number", "Number", true, true, true),
            new ColumnOption("Date", "Date", true, false, true),
            new ColumnOption("Reference", "Reference", true, false, true),
            new ColumnOption("Client", "Client", true, false, true),
            new ColumnOption("PurchaseOrder", "PurchaseOrder", true, false, false),
            new ColumnOption("Status", "Status", true, false, true),
            new ColumnOption("Total", "Total", true, false, false),
            new ColumnOption("Tax", "Tax", true, false, false),
            new ColumnOption("Outstanding", "Outstanding", true, false, false),
        ]);
    }

    /// <summary>
    /// The formatted totals are not notified when the decimals change; RaiseTotals raises them
    /// after LoadAsync sets YearTotal, YearTax and YearOutstanding.
    /// </summary>
    public string YearTotalText => Money.Exact(YearTotal);
    public string YearTaxText => Money.Exact(YearTax);
    public string YearOutstandingText => Money.Exact(YearOutstanding);

    [Reactive] public string EditorError { get; set; } = null!;

    /// <summary>
    /// Derived from EditorError; every place that sets EditorError raises this by hand.
    /// </summary>
    public bool HasEditorError => !string.IsNullOrEmpty(EditorError);

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> NewCommand { get; }
    public ReactiveCommand<Unit, Unit> AiImportCommand { get; }

    private async Task OpenAiImportAsync()
    {
        // Opens the editor in purchase-import mode with no existing invoice. It reloads whatever
        // the panel returns, and it does not take _navigationLock.
        var editor = (AddEditInvoiceViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditInvoiceViewModel),
            new InvoiceEditorContext(null, true, PurchaseImport: true));
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditInvoiceViewModel>(editor);
        await LoadAsync();
    }
    public ReactiveCommand<InvoiceRow, Unit> OpenCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> EditCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> IssueCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> CreditCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> DeleteCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> PrintCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> OpenOrderCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> SituationsCommand { get; }
    public ReactiveCommand<InvoiceRow, Unit> SettleCommand { get; }
    public ReactiveCommand<Unit, Unit> PreviousYearCommand { get; }
    public ReactiveCommand<Unit, Unit> NextYearCommand { get; }

    /// <summary>
    /// Fetches the page, then the payable dues for the rows on it, then the per-direction counts
    /// and the year totals, in that order. If any step throws, the fields set before it keep their
    /// new values and the ones after keep their old values. A load superseded by a newer one stops
    /// writing; Loaded(true) runs after the catch of the latest load, so the busy state ends with it.
    /// </summary>
    private async Task LoadAsync()
    {
        var version = ++_loadVersion;
        ClearLoadError();

        try
        {
            // Marks the list as busy; only the latest load clears this, at the end.
            Loaded(false);

            var direction = ShowPurchases ? InvoiceDirection.Purchase : InvoiceDirection.Sale;

            // Blank or whitespace search text is sent as null, and the "all" option sends a null
            // status. Skip and size come from the base paging state.
            var page = await _invoices.GetPagedAsync(new PagedInvoiceRequestDto
            {
                Year = Year,
                Direction = direction,
                Search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText,
                Status = SelectedStatus?.Value,
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending == true
            });
            // Payable dues map invoice id to due id and are only requested for a non-empty
            // purchase page. Sales pages get an empty map, so every sales row gets a null due id.
            var payableDues = ShowPurchases && page.Items.Count > 0
                ? await _reconciliation.GetPayableDuesAsync(page.Items.Select(i => i.Id).ToList())
                : new Dictionary<Guid, Guid>();
            // Checked after both awaits, so a superseded load never replaces the rows.
            if (version != _loadVersion) return;
            Invoices = new ObservableCollection<InvoiceRow>(page.Items.Select(i =>
                new InvoiceRow(i, i.PurchaseOrderNumber, payableDues.TryGetValue(i.Id, out var dueId) ? dueId : null)));
            HasInvoices = Invoices.Count > 0;
            UpdatePagingTotals(page.TotalCount, Invoices.Count);

            // Counts cover both directions for the year, whatever the search or status filter. A
            // direction missing from the result counts as 0.
            var counts = await _invoices.CountByDirectionAsync(Year);
            if (version != _loadVersion) return;
            SalesCount = counts.GetValueOrDefault(InvoiceDirection.Sale);
            PurchasesCount = counts.GetValueOrDefault(InvoiceDirection.Purchase);
            // Tab items are addressed by position: 0 is sales and 1 is purchases, matching the
            // order they were built in the constructor.
            Directions[0].Text = SalesTabText;
            Directions[1].Text = PurchasesTabText;

            var totals = await _invoices.GetYearTotalsAsync(Year, direction);
            if (version != _loadVersion) return;
            YearTotal = totals.Total;
            YearTax = totals.Tax;
            YearOutstanding = totals.Outstanding;
            // YearTaxLabel and ShowSales are computed from ShowPurchases and have no notification
            // of their own.
            this.RaisePropertyChanged(nameof(YearTaxLabel));
            this.RaisePropertyChanged(nameof(ShowSales));
            RaiseTotals();
        }
        catch (Exception ex)
        {
            // A superseded load fails silently. Otherwise the message is shown raw as an error,
            // and also used as a localization key for the load error area.
            if (version != _loadVersion) return;
            DisplayError(ex.Message);
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }

        if (version == _loadVersion) Loaded(true);
    }

    private void RaiseTotals()
    {
        // Raises the three formatted total properties one after another.
        foreach (var property in new[]
        {
            nameof(YearTotalText), nameof(YearTaxText), nameof(YearOutstandingText)
        }) this.RaisePropertyChanged(property);
    }

    private async Task OpenAsync(InvoiceRow? row)
    {
        if (row is null) return;

        var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
        if (!entityUi.CanOpen("invoice")) return;
        // Returns false at once if another navigation holds the lock, so the click is ignored.
        if (!await _navigationLock.WaitAsync(0)) return;

        try
        {
            // The list reloads after the detail view returns, so changes made there show up. Any
            // failure is shown as a message, and the lock is always released.
            await entityUi.OpenDetailAsync(new EntityRef("invoice", row.Dto.Id));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>Ouvre l'éditeur de facture : nouvelle facture ou brouillon ; une facture émise n'est pas modifiable.</summary>
    private async Task OpenEditorAsync(InvoiceRow? row)
    {
        // A new invoice (null row) or a draft passes. An issued invoice sets the editor error and
        // does not open the editor.
        if (row is not null && !row.IsDraft)
        {
            EditorError = LanguageLocalizer.Instance["InvoiceIssuedNotEditable"];
            this.RaisePropertyChanged(nameof(HasEditorError));
            return;
        }

        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            EditorError = string.Empty;
            this.RaisePropertyChanged(nameof(HasEditorError));

            var editor = (AddEditInvoiceViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditInvoiceViewModel), new InvoiceEditorContext(row?.Dto, ShowPurchases));
            // When the panel returns null the list is not reloaded. The finally block still
            // releases the lock on this early return.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditInvoiceViewModel>(editor) is null)
            {
                return;
            }

            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    private async Task IssueAsync(InvoiceRow? row)
    {
        // Only drafts can be issued, and only under a desktop lifetime, which supplies the owner
        // window for the dialog.
        if (row is null || !row.IsDraft) return;
        if (Avalonia.Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime appLifetime) return;

        var confirmationDialog = new ConfirmationWindow();
        confirmationDialog.DataContext = new CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationViewModel(
            deleteTask: async () =>
            {
                // Purchases are issued through reconciliation. If that is not executed, the
                // suspended message appears in the editor error, and the list reloads either way.
                if (row.Dto.Direction == InvoiceDirection.Purchase)
                {
                    var result = await _reconciliation.IssueReconciledAsync(row.Dto.Id);
                    if (!result.Executed)
                    {
                        EditorError = LanguageLocalizer.Instance["ReconIssueSuspended"];
                        this.RaisePropertyChanged(nameof(HasEditorError));
                    }
                }
                else await _invoices.IssueAsync(row.Dto.Id);

                await LoadAsync();
            },
            message: LanguageLocalizer.Instance["InvoiceIssueConfirm"],
            confirmText: LanguageLocalizer.Instance["Issue"]);
        await confirmationDialog.ShowDialog(appLifetime.MainWindow);
    }

    private async Task CreditAsync(InvoiceRow? row)
    {
        // Only issued invoices can get a credit note. The credit call and the reload are handed to
        // the confirmation dialog as its task.
        if (row is null || !row.IsIssued) return;
        if (Avalonia.Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime appLifetime) return;

        var confirmationDialog = new ConfirmationWindow();
        confirmationDialog.DataContext = new CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationViewModel(
            deleteTask: async () =>
            {
                await _invoices.CreditAsync(row.Dto.Id);
                await LoadAsync();
            },
            message: LanguageLocalizer.Instance["InvoiceCreditConfirm"],
            confirmText: LanguageLocalizer.Instance["CreditNote"]);
        await confirmationDialog.ShowDialog(appLifetime.MainWindow);
    }

    private async Task DeleteAsync(InvoiceRow? row)
    {
        // Drafts are deleted without a confirmation dialog; failures surface as an error message
        // and skip the reload.
        if (row is null || !row.IsDraft) return;

        try
        {
            await _invoices.DeleteDraftAsync(row.Dto.Id);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private async Task PrintAsync(InvoiceRow? row)
    {
        // Only sales invoices print. An incomplete document puts a warning listing the missing
        // mentions into EditorError; a complete one clears any earlier error.
        if (row is null || !row.IsSale) return;

        try
        {
            var document = await _documents.OpenAsync(row.Dto.Id);
            EditorError = document.IsComplete
                ? string.Empty
                : InvoiceOverviewViewModel.MissingMentionsWarning(document.MissingMentions);
            this.RaisePropertyChanged(nameof(HasEditorError));
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private async Task ExportAsync()
    {
        try
        {
            // Exports only the rows currently loaded, so the current page and filters, not the
            // whole year. The file name carries the year.
            await CsvExporter.ExportAsync($"factures-{Year}",
                ["Numero", "Date", "Client", "HT", "TVA", "TTC", "Reste", "Etat"],
                Invoices.Select(i => (IReadOnlyList<object?>)
                    [i.Dto.Number, i.Dto.Date, i.ClientName, i.Dto.TotalExclTax, i.Dto.TotalTax, i.Dto.TotalInclTax,
                        i.Dto.Outstanding, i.Dto.Status]).ToList());
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }
}
