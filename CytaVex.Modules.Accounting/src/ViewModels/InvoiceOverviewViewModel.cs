/*
 * Shows one invoice read-only and drives the actions taken from it. The constructor stores the
 * services and the invoice passed in, builds the tabs and commands, and starts loading.
 * OnLoadAsync then reads the invoice again along with its settlements, journal entries, the
 * payable due (for a purchase) and the missing printed mentions (for a sale). It finishes by
 * raising a change for every property, because almost all of them are computed from Invoice and
 * the loaded lists on each read. Commands that change the invoice elsewhere call InitializeAsync
 * afterwards so the sheet reflects the new state.
 */
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Modularity;
using CytaVex.Purchases;
using ReactiveUI;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// The read-only sheet of an issued invoice (<see cref="Views.InvoiceOverviewView"/>): its lines and
/// totals, the settlements imputed to it, its journal entry and, for a purchase, the situations
/// reconciled against it. From it the invoice is printed, settled, credited or its party opened.
/// </summary>
public class InvoiceOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly IInvoiceAppService _invoices;
    private readonly IInvoiceDocumentService _documents;
    private readonly ICashierAppService _cashiers;
    private readonly IAccountAppService _accounts;
    private readonly IInvoiceReconciliationAppService _reconciliation;
    /// <summary>
    /// Set only by OnLoadAsync and only for a purchase. While it is null, CanSettle is false, so a
    /// purchase shows no lead action until loading has found a payable due.
    /// </summary>
    private Guid? _payableDueId;

    public InvoiceOverviewViewModel(IInvoiceAppService invoices, IInvoiceDocumentService documents,
        ICashierAppService cashiers, IAccountAppService accounts,
        IInvoiceReconciliationAppService reconciliation, InvoiceDto invoice)
    {
        _invoices = invoices;
        _documents = documents;
        _cashiers = cashiers;
        _accounts = accounts;
        _reconciliation = reconciliation;
        Invoice = invoice;

        // The first string of each option is the key that OpenEntryCommand selects by ("Entry"),
        // so renaming a key breaks that command. The true flag marks Overview as the tab shown
        // first.
        TabStrip = new TabLayoutSet("InvoiceSheet",
            new TabOption("Overview", "Overview", true),
            new TabOption("Settlements", "InvoiceSettlements"),
            new TabOption("Entry", "Entry"),
            new TabOption("Reconciliation", "Reconciliation"));
        // Only a purchase gets this child view model, so SituationsVm stays null for a sale. It
        // receives the number and total of the invoice passed to the constructor, and a later
        // reload does not rebuild it.
        if (IsPurchase)
            SituationsVm = (InvoiceSituationsViewModel)ApplicationServiceProvider.CreateInstance(typeof(InvoiceSituationsViewModel),
                new InvoiceSituationsContext(invoice.Id, NumberText, invoice.TotalInclTax));

        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<InvoiceOverviewViewModel>(this));
        // One button serves both directions. SettleAsync checks CanSettle again itself, so
        // invoking the command on a purchase without a due does nothing.
        LeadCommand = ReactiveCommand.CreateFromTask(() => IsSale ? PrintAsync() : SettleAsync());
        CollectCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // The sheet reloads only when the receipt dialog returns true, so cancelling the
            // receipt leaves the loaded data as it was.
            if (await ApplicationServiceProvider.ResolveService<ICashierUiHost>().OpenInvoiceReceiptAsync(Invoice.Id))
                await InitializeAsync();
        });
        // Picks the client or the supplier id by direction. OpenAsync ignores a null id, so a
        // party-less invoice opens nothing.
        OpenPartyCommand = ReactiveCommand.CreateFromTask(() =>
            OpenAsync(IsSale ? "client" : "supplier", IsSale ? Invoice.ClientId : Invoice.SupplierId));
        OpenOrderCommand = ReactiveCommand.CreateFromTask(() => OpenAsync("purchase-order", Invoice.PurchaseOrderId));
        OpenCreditNoteCommand = ReactiveCommand.CreateFromTask(() => OpenAsync("invoice", Invoice.CreditNoteId));
        // A null row gives a null cashier id through the ?. operator, and OpenAsync then does
        // nothing.
        OpenSettlementCommand = ReactiveCommand.CreateFromTask<InvoiceSettlementRow>(row =>
            OpenAsync("cashier", row?.Dto.CashierId));
        OpenEntryCommand = ReactiveCommand.Create(() => { TabStrip.SelectedKey = "Entry"; });
        JustifyOffMarketCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (await ApplicationServiceProvider.ResolveService<IPurchaseOrderUiHost>().OpenOffMarketJustificationAsync(Invoice.Id))
                await InitializeAsync();
        });
        CopyNumberCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // The clipboard is reached through the main window of a classic desktop lifetime.
            // Under any other lifetime, or without a clipboard, the copy is skipped silently.
            var window = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (TopLevel.GetTopLevel(window)?.Clipboard is { } clipboard)
                await clipboard.SetTextAsync(Invoice.Number);
        });
        CreditCommand = ReactiveCommand.CreateFromTask(CreditAsync);

        // Until loading completes, the sheet shows the invoice passed in, with empty lines,
        // settlements and entries from the field initializers.
        BeginLoading();
    }

    /// <summary>
    /// The attribute notifies only Invoice itself. The many properties derived from it are
    /// refreshed by the blanket notification at the end of OnLoadAsync.
    /// </summary>
    [ReactiveUI.Fody.Helpers.Reactive] public InvoiceDto Invoice { get; private set; }

    /// <summary>
    /// Built on each read from the current invoice id, as the "invoice" entity type that
    /// OpenCreditNoteCommand also opens.
    /// </summary>
    public EntityRef EntityRef => new("invoice", Invoice.Id);
    public string EntityDisplayName => NumberText;

    public TabLayoutSet TabStrip { get; }

    /// <summary>The situations reconciled against a purchase; none for a sale.</summary>
    public InvoiceSituationsViewModel SituationsVm { get; }

    public bool IsSale => Invoice.Direction == InvoiceDirection.Sale;
    public bool IsPurchase => !IsSale;

    public bool HasNumber => !string.IsNullOrEmpty(Invoice.Number);
    /// <summary>
    /// An invoice without a number shows a dash, and the same text is used as the entity display
    /// name.
    /// </summary>
    public string NumberText => HasNumber ? Invoice.Number : "—";
    public string PartyName => Invoice.ClientName ?? string.Empty;
    public string PartyLabel => LanguageLocalizer.Instance[IsSale ? "Client" : "Supplier"];
    public string PartyNif => string.IsNullOrWhiteSpace(Invoice.ClientNif) ? "—" : Invoice.ClientNif;
    public string PartyIconKey => IsSale ? "UserGroupIcon" : "BuildingIcon";
    public string OpenPartyTip => LanguageLocalizer.Instance[IsSale ? "OpenClient" : "OpenSupplier"];
    /// <summary>
    /// Dates use the localizer's culture, so month abbreviations follow the chosen language.
    /// </summary>
    public string DateText => Invoice.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string DueDateText => Invoice.DueDate?.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture) ?? "—";
    public string SupplierReference => Invoice.SupplierReference;
    public bool HasSupplierReference => IsPurchase && !string.IsNullOrWhiteSpace(Invoice.SupplierReference);
    public string Notes => Invoice.Notes;
    public bool HasNotes => !string.IsNullOrWhiteSpace(Invoice.Notes);

    /// <summary>
    /// The key is formed from the status name; a Paid invoice, for example, looks up "InvoicePaid".
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[$"Invoice{Invoice.Status}"];
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    /// <summary>
    /// Only Issued and Paid have their own colours; every other status falls back to red. The soft
    /// and strong chip keys above are both derived from this one brush key.
    /// </summary>
    private string AccentBrushKey => Invoice.Status switch
    {
        InvoiceStatus.Issued => "BlueBrush",
        InvoiceStatus.Paid => "GreenBrush",
        _ => "RedBrush"
    };

    /// <summary>An issued invoice past its due date with something left to pay.</summary>
    public bool IsOverdue => Invoice.Status == InvoiceStatus.Issued && Invoice.DueDate < DateTime.Today && Invoice.Outstanding > 0;
    /// <summary>
    /// IsOverdue is true only when DueDate has a value, because a lifted comparison with null is
    /// false, so the null-forgiving operator cannot fail here. A due date ten days before today
    /// gives a Days value of 10 in the formatted text.
    /// </summary>
    public string OverdueText => IsOverdue
        ? string.Format(LanguageLocalizer.Instance["DueOverdueDays"], (DateTime.Today - Invoice.DueDate!.Value).Days)
        : string.Empty;

    public string TotalExclTaxText => Money.Exact(Invoice.TotalExclTax);
    public string TotalVatText => Money.Exact(Invoice.TotalTax);
    public string TotalInclTaxText => Money.Exact(Invoice.TotalInclTax);
    public string PaidText => Money.Exact(Invoice.Paid);
    public string OutstandingText => Money.Exact(Invoice.Outstanding);
    /// <summary>
    /// Paid and other statuses hide the outstanding amount even when it is non-zero.
    /// </summary>
    public bool ShowsOutstanding => Invoice.Status == InvoiceStatus.Issued;

    public bool HasOrder => Invoice.PurchaseOrderId is not null;
    public string OrderNumber => Invoice.PurchaseOrderNumber ?? "—";
    public bool IsOffMarket => Invoice.OffMarket;
    public string OffMarketReason => Invoice.OffMarketReason;
    /// <summary>A purchase tied to no order is justified as off-market.</summary>
    public bool CanJustifyOffMarket => IsPurchase && !HasOrder && Invoice.Status == InvoiceStatus.Issued;

    public bool HasCreditNote => Invoice.CreditNoteId is not null;
    /// <summary>
    /// Evaluated even without a credit note, in which case the number part is empty.
    /// </summary>
    public string CreditNoteText => string.Format("{0} {1}", LanguageLocalizer.Instance["CreditNote"], Invoice.CreditNoteNumber);
    /// <summary>
    /// Both Issued and Paid can be credited; CreditAsync checks this again before asking for
    /// confirmation.
    /// </summary>
    public bool CanCredit => Invoice.Status is InvoiceStatus.Issued or InvoiceStatus.Paid;
    public string CreditActionLabel => LanguageLocalizer.Instance["CreditNote"];

    /// <summary>The lead action: a sale is printed, an issued purchase with a due is paid.</summary>
    public bool HasLead => IsSale || CanSettle;
    public string LeadText => LanguageLocalizer.Instance[IsSale ? "Print" : "DuePay"];
    /// <summary>
    /// Requires the due found during loading as well as an amount left to pay, so a fully paid
    /// purchase shows no lead action.
    /// </summary>
    private bool CanSettle => Invoice.Status == InvoiceStatus.Issued && _payableDueId is not null && Invoice.Outstanding > 0;

    /// <summary>A sale with something left to collect, where the cash register offers its receipt.</summary>
    public bool CanCollect => IsSale && Invoice.Status == InvoiceStatus.Issued && Invoice.Outstanding > 0
        && ApplicationServiceProvider.Provider.GetService(typeof(ICashierUiHost)) is not null;

    public List<InvoiceSheetLineRow> Lines { get; private set; } = [];
    public List<InvoiceSettlementRow> Settlements { get; private set; } = [];
    public bool HasSettlements => Settlements.Count > 0;
    public List<InvoiceEntryRow> Entries { get; private set; } = [];
    public bool HasEntries => Entries.Count > 0;

    /// <summary>The mandatory mentions the printed sale would miss, and where they are filled in.</summary>
    public string MissingMentionsText { get; private set; } = string.Empty;
    public string MissingMentionsWhere { get; private set; } = string.Empty;

    /// <summary>The label key of each mandatory mention's path, as the company settings and the client's sheet name it.</summary>
    private static readonly Dictionary<string, string> MentionKeys = new()
    {
        ["company.name"] = "CompanyName", ["company.address"] = "CompanyAddress", ["company.nif"] = "Nif", ["company.nis"] = "Nis",
        ["company.rc"] = "RegistreCommerce", ["company.article_imposition"] = "ArticleImposition", ["number"] = "Number", ["client_name"] = "ClientName",
    };

    /// <summary>The warning that lists the missing mentions by their labels.</summary>
    internal static string MissingMentionsWarning(IEnumerable<string> paths) =>
        LanguageLocalizer.Instance["InvoiceMissingMentions"] + " "
        + string.Join(", ", paths.Select(path => LanguageLocalizer.Instance[MentionKeys.GetValueOrDefault(path, path)]));

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> LeadCommand { get; }
    public ReactiveCommand<Unit, Unit> CollectCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenPartyCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenOrderCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenCreditNoteCommand { get; }
    public ReactiveCommand<InvoiceSettlementRow, Unit> OpenSettlementCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenEntryCommand { get; }
    public ReactiveCommand<Unit, Unit> JustifyOffMarketCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyNumberCommand { get; }
    public ReactiveCommand<Unit, Unit> CreditCommand { get; }

    /// <summary>Reads the invoice again with its settlements, its entries and, for a sale, its printed mentions.</summary>
    protected override async Task OnLoadAsync()
    {
        // Replaces the invoice first, because every later step uses the fresh id, direction and
        // status.
        Invoice = await _invoices.GetAsync(Invoice.Id);
        Lines = Invoice.Lines.Select(line => new InvoiceSheetLineRow(line)).ToList();
        Settlements = (await _cashiers.GetInvoiceSettlementsAsync(Invoice.Id)).Select(s => new InvoiceSettlementRow(s)).ToList();
        // Maps each account id to "code name" for the entry rows. ToDictionary throws if the chart
        // returns the same id twice, and that failure goes to ReportLoadFailureAsync.
        var accounts = (await _accounts.GetChartAsync()).ToDictionary(a => a.Id, a => $"{a.Code} {a.Name}");
        Entries = (await _invoices.GetJournalEntriesAsync(Invoice.Id)).Select(e => new InvoiceEntryRow(e, accounts)).ToList();
        // For a sale, the && short-circuits and no dues are requested. For a purchase, the due is
        // kept only when the returned map has an entry for this invoice; otherwise the id becomes
        // null and settling is disabled.
        _payableDueId = IsPurchase && (await _reconciliation.GetPayableDuesAsync([Invoice.Id])).TryGetValue(Invoice.Id, out var due)
            ? due
            : null;

        // Both texts are cleared before recomputing, so a warning from an earlier read disappears
        // once the mentions are filled in, or when the invoice is a purchase.
        MissingMentionsText = MissingMentionsWhere = string.Empty;
        if (IsSale)
        {
            // The sale is rendered only to learn which mention paths it would lack; the document
            // itself is not shown here.
            var missing = (await _documents.RenderAsync(Invoice.Id)).MissingMentions;
            if (missing.Count > 0)
            {
                // For paths "company.nif" and "client_name", the warning lists both labels, and
                // the where text joins the company message and the client message. Distinct
                // ensures several company paths still yield only one company message.
                MissingMentionsText = MissingMentionsWarning(missing);
                // "company.nif" is filled in the company's settings, any other path on the client's sheet.
                MissingMentionsWhere = string.Join(" ", missing
                    .Select(path => path.StartsWith("company.", StringComparison.OrdinalIgnoreCase) ? "InvoiceMentionsInCompany" : "InvoiceMentionsInClient")
                    .Distinct().Select(key => LanguageLocalizer.Instance[key]));
            }
        }

        // Every text above follows the invoice read again.
        this.RaisePropertyChanged(string.Empty);
    }

    protected override Task ReportLoadFailureAsync(Exception exception)
    {
        // The exception message is used as a localization key. A message with no entry in the
        // localizer is passed to it as is.
        DisplayLoadError(LanguageLocalizer.Instance[exception.Message]);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing when the id is null or the entity UI cannot open that type, so callers need no
    /// checks of their own.
    /// </summary>
    private static async Task OpenAsync(string entityType, Guid? id)
    {
        var entities = ApplicationServiceProvider.ResolveService<IEntityUi>();
        if (id is { } entityId && entities.CanOpen(entityType))
            await entities.OpenDetailAsync(new EntityRef(entityType, entityId));
    }

    /// <summary>Opens the printed sale; missing mentions are reported, the paper still opens.</summary>
    private async Task PrintAsync()
    {
        try
        {
            // Opening the document also rechecks the mentions. Only MissingMentionsText is updated
            // and notified here; MissingMentionsWhere keeps its value from the last load.
            var document = await _documents.OpenAsync(Invoice.Id);
            MissingMentionsText = document.IsComplete
                ? string.Empty
                : MissingMentionsWarning(document.MissingMentions);
            this.RaisePropertyChanged(nameof(MissingMentionsText));
        }
        catch (Exception ex)
        {
            // Errors are shown to the user rather than rethrown, so the command does not fault.
            DisplayError(ex.Message);
        }
    }

    /// <summary>Pays the purchase's due from the supplier schedule, then reads the invoice again.</summary>
    private async Task SettleAsync()
    {
        if (!CanSettle) return;
        // Settling happens on the supplier-due detail. The invoice is read again afterwards
        // whatever the user did there.
        await OpenAsync("supplier-due", _payableDueId);
        await InitializeAsync();
    }

    /// <summary>Cancels the invoice by a credit note once the user confirms, then shows the note.</summary>
    private async Task CreditAsync()
    {
        if (!CanCredit) return;
        // Without a desktop lifetime there is no main window to own the dialog, so nothing
        // happens.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop) return;

        var confirmation = new ConfirmationWindow
        {
            DataContext = new CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationViewModel(
                deleteTask: async () =>
                {
                    try
                    {
                        // The credit callback catches its own failures and always reloads
                        // afterwards, so the sheet reflects whatever state the server ended in,
                        // including a new credit note link.
                        await _invoices.CreditAsync(Invoice.Id);
                    }
                    catch (Exception ex)
                    {
                        DisplayError(ex.Message);
                    }
                    await InitializeAsync();
                },
                message: LanguageLocalizer.Instance["InvoiceCreditConfirm"],
                confirmText: LanguageLocalizer.Instance["CreditNote"])
        };
        // Shown as a modal dialog owned by the main window, and CreditAsync returns only when it
        // closes.
        await confirmation.ShowDialog(desktop.MainWindow);
    }
}
