/*
 * Edits a draft sale or purchase invoice in a sliding panel. The constructor copies the invoice
 * from InvoiceEditorContext into editable fields and InvoiceLineEditor rows, and LoadAsync then
 * fills the client, supplier and account pickers and may start reading a supplier document. For a
 * purchase, choosing a supplier loads its orders, and choosing an order fetches a reconciliation
 * panel that compares the draft's total with that order. A read document fills fields through
 * ApplyDocumentAsync and marks each one; hand edits clear those marks, and the number of marks
 * left at save decides whether the reading is recorded as accepted or amended.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Accounting;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Controls.Ai;
using DynamicData;
using DynamicData.Binding;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Clients;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>A client or supplier offered in the editor's pickers.</summary>
public sealed record PartyOption(Guid Id, string Name)
{
    public override string ToString() => Name;
}

/// <summary>A supplier's order a purchase invoice may be attached to.</summary>
public sealed record OrderOption(Guid Id, string Label)
{
    public override string ToString() => Label;
}

/// <summary>One line of the invoice being edited; the amounts follow quantity, price and rate.</summary>
public sealed class InvoiceLineEditor : ReactiveObject
{
    [Reactive] public string Description { get; set; } = string.Empty;
    /// <summary>
    /// A new line starts at quantity 1, so typing a price alone already gives an amount.
    /// </summary>
    [Reactive] public decimal? Quantity { get; set; } = 1;
    [Reactive] public decimal? UnitPrice { get; set; }
    [Reactive] public int VatRate { get; set; }
    [Reactive] public AccountOption? Account { get; set; }

    /// <summary>
    /// The amount is rounded per line with the default to-even rule, for example 3 × 12.345 =
    /// 37.035, which gives 37.04; totals add these rounded values.
    /// </summary>
    public decimal AmountExclTax => Math.Round((Quantity ?? 0) * (UnitPrice ?? 0), 2);
    /// <summary>
    /// Tax is taken from the rounded amount: 37.04 at 19 % is 7.0376, which gives 7.04.
    /// </summary>
    public decimal TaxAmount => Math.Round(AmountExclTax * VatRate / 100m, 2);
    public string AmountText => Money.Exact(AmountExclTax);
    public bool HasGap { get; set; }

    public InvoiceLineEditor()
    {
        // Computed amounts have no storage, so changes to their inputs must raise them by hand for
        // bindings to refresh.
        this.WhenAnyValue(x => x.Quantity, x => x.UnitPrice, x => x.VatRate)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(AmountExclTax));
                this.RaisePropertyChanged(nameof(AmountText));
            });
    }

    /// <summary>
    /// Empty quantity or price is sent as 0; a line without an account sends a null AccountId.
    /// </summary>
    public InvoiceLineDto ToDto() => new()
    {
        Description = Description,
        Quantity = Quantity ?? 0,
        UnitPrice = UnitPrice ?? 0,
        VatRate = VatRate,
        AccountId = Account?.Id
    };
}

/// <summary>
/// The draft invoice editor of the sliding panel: a sale to a client or a purchase from a supplier,
/// its dates, lines and notes. Saving writes the draft and closes the panel with it.
/// </summary>
public class AddEditInvoiceViewModel : ViewModelBase
{
    private readonly IInvoiceAppService _invoices;
    private readonly IClientAppService _clients;
    private readonly ISupplierAppService _suppliers;
    private readonly IAccountAppService _accounts;
    private readonly InvoiceEditorContext _context;

    /// <summary>True while a reading fills the fields: those changes keep their document marks.</summary>
    private bool _applyingDocument;
    /// <summary>The total the read document printed, checked against the draft's own addition.</summary>
    private decimal? _documentTotalInclTax;
    /// <summary>How many marks the reading set; fewer at save time means the user reworked it.</summary>
    private int _proposedMarks;

    public AddEditInvoiceViewModel(IInvoiceAppService invoices, IClientAppService clients,
        ISupplierAppService suppliers, IAccountAppService accounts, IPurchaseDocumentExtractor documents,
        ISupplierFromDocumentFactory supplierCreation, InvoiceEditorContext context)
    {
        Intake = new PurchaseDocumentIntake(documents);
        Intake.Extracted += ApplyDocumentAsync;
        Intake.Forgotten += ForgetDocument;
        SupplierLookup = new SupplierFromDocument(supplierCreation);
        SupplierLookup.Created += SelectCreatedSupplierAsync;
        // A field the user changes by hand loses its mark; one the reading fills keeps it.
        this.WhenAnyValue(x => x.EditSupplier).Skip(1).Subscribe(_ => { if (!_applyingDocument) SupplierFromDocument = false; });
        // WhenAnyValue emits the current value at once; Skip(1) keeps that first emission from
        // clearing a mark.
        this.WhenAnyValue(x => x.EditDate).Skip(1).Subscribe(_ => { if (!_applyingDocument) DateFromDocument = false; });
        this.WhenAnyValue(x => x.EditDueDate).Skip(1).Subscribe(_ => { if (!_applyingDocument) DueDateFromDocument = false; });
        this.WhenAnyValue(x => x.EditSupplierReference).Skip(1).Subscribe(_ => { if (!_applyingDocument) ReferenceFromDocument = false; });

        _invoices = invoices;
        _clients = clients;
        _suppliers = suppliers;
        _accounts = accounts;
        _context = context;
        // The direction is fixed for the editor's life and decides which picker, checks and
        // service calls apply.
        IsPurchase = context.Purchase;

        var edit = context.Invoice;
        EditDate = edit?.Date ?? DateTime.Today;
        EditDueDate = edit?.DueDate;
        EditSupplierReference = edit?.SupplierReference ?? string.Empty;
        EditNotes = edit?.Notes ?? string.Empty;
        EditOffMarket = edit?.OffMarket ?? false;
        EditOffMarketReason = edit?.OffMarketReason ?? string.Empty;
        // Rows are copied without their accounts; LoadAsync sets those later by position, once the
        // chart is read.
        Lines = new ObservableCollection<InvoiceLineEditor>((edit?.Lines ?? []).Select(l => new InvoiceLineEditor
        {
            Description = l.Description,
            Quantity = l.Quantity,
            UnitPrice = l.UnitPrice,
            VatRate = l.VatRate
        }));
        // The table always holds at least one row to type into.
        if (Lines.Count == 0)
            Lines.Add(new InvoiceLineEditor());

        AddLineCommand = ReactiveCommand.Create(() => { Lines.Add(new InvoiceLineEditor()); UpdateTotals(); });
        RemoveLineCommand = ReactiveCommand.Create<InvoiceLineEditor>(line => { Lines.Remove(line); UpdateTotals(); });
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() =>
        {
            // Closing without saving records the reading as rejected.
            Intake.RecordDecision(AiDecision.Rejected);
            // The panel closes with no result, unlike a save, which closes it with this view
            // model.
            SlidingContentService.Instance.CloseSlidingContent<AddEditInvoiceViewModel>(null);
        });

        // The change set fires on adds and removes and, through AutoRefresh, on any row property
        // change. It also emits the initial rows, so the totals are filled once here.
        Lines.ToObservableChangeSet().AutoRefresh().Subscribe(_ => UpdateTotals());
        // A purchase is attached to one of its supplier's orders, against which it is reconciled;
        // these reads follow the user's changes, so each takes a service (and context) of its own.
        this.WhenAnyValue(x => x.EditSupplier).Subscribe(supplier => _ = LoadOrdersAsync(supplier));
        // The first emission, with no order, hides the reconciliation panel.
        this.WhenAnyValue(x => x.EditPurchaseOrder).Subscribe(order => _ = RefreshPanelAsync());
        // Loading runs without being awaited; its own catch turns failures into EditorError.
        _ = LoadAsync();
    }

    public bool IsPurchase { get; }
    public bool IsSale => !IsPurchase;
    public bool IsEdit => _context.Invoice is not null;
    public string EditorTitle => LanguageLocalizer.Instance[IsEdit ? "EditInvoice" : "NewInvoice"];

    public IReadOnlyList<int> Rates { get; } = [0, 5, 9, 19];

    /// <summary>The supplier's invoice read by the assistant, for a purchase.</summary>
    public PurchaseDocumentIntake Intake { get; }
    /// <summary>The supplier the read document names, found among the cards or created from it.</summary>
    public SupplierFromDocument SupplierLookup { get; }
    /// <summary>A purchase may be read from its document where the assistant is available.</summary>
    public bool CanReadDocument => IsPurchase && Intake.IsAvailable;
    [Reactive] public string DocumentNote { get; set; } = string.Empty;
    [Reactive] public string LinesNote { get; set; } = string.Empty;
    [Reactive] public string TotalsNote { get; set; } = string.Empty;
    [Reactive] public bool SupplierFromDocument { get; set; }
    [Reactive] public bool DateFromDocument { get; set; }
    [Reactive] public bool DueDateFromDocument { get; set; }
    [Reactive] public bool ReferenceFromDocument { get; set; }

    /// <summary>The printed total against the draft's, when they differ by more than a cent.</summary>
    public string TotalsCheckText
    {
        get
        {
            // Adds the per-line rounded amounts and tax, as UpdateTotals does.
            var draft = Lines.Sum(l => l.AmountExclTax + l.TaxAmount);
            // With no printed total, or a gap of at most one cent, the text is empty: a printed
            // 119.01 against a draft 119.00 shows nothing, while 120.00 against 119.00 shows both
            // values.
            return _documentTotalInclTax is not { } printed || Math.Abs(printed - draft) <= 0.01m
                ? string.Empty
                : string.Format(LanguageLocalizer.Instance["AiDocTotalsCheckFormat"], Money.Exact(printed), Money.Exact(draft));
        }
    }

    [Reactive] public List<PartyOption> Clients { get; set; } = [];
    [Reactive] public List<PartyOption> Suppliers { get; set; } = [];
    [Reactive] public PartyOption? EditClient { get; set; }
    [Reactive] public PartyOption? EditSupplier { get; set; }
    [Reactive] public DateTime? EditDate { get; set; }
    [Reactive] public DateTime? EditDueDate { get; set; }
    [Reactive] public string EditSupplierReference { get; set; }
    [Reactive] public string EditNotes { get; set; }
    [Reactive] public bool EditOffMarket { get; set; }
    [Reactive] public string EditOffMarketReason { get; set; }
    [Reactive] public List<OrderOption> PurchaseOrders { get; set; } = [];
    [Reactive] public OrderOption? EditPurchaseOrder { get; set; }
    /// <summary>The reconciliation of the draft's total with the attached order: the gap and what the order still covers.</summary>
    [Reactive] public bool HasPanel { get; set; }
    [Reactive] public string PanelBgKey { get; set; } = string.Empty;
    [Reactive] public string PanelFgKey { get; set; } = string.Empty;
    [Reactive] public string PanelGapText { get; set; } = string.Empty;
    [Reactive] public string PanelSummary { get; set; } = string.Empty;
    [Reactive] public List<AccountOption> LineAccounts { get; set; } = [];
    public bool HasLineAccounts => LineAccounts.Count > 0;
    public string LineAccountHint => LanguageLocalizer.Instance["Account"];

    public ObservableCollection<InvoiceLineEditor> Lines { get; }
    [Reactive] public string DraftExclTaxText { get; set; } = string.Empty;
    [Reactive] public string DraftTaxText { get; set; } = string.Empty;
    [Reactive] public string DraftTotalText { get; set; } = string.Empty;
    [Reactive] public string EditorError { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> AddLineCommand { get; }
    public ReactiveCommand<InvoiceLineEditor, Unit> RemoveLineCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>The saved draft, once <see cref="SaveCommand"/> has run.</summary>
    public InvoiceDto? Saved { get; private set; }

    /// <summary>Reads the pickers one after the other on the panel's context.</summary>
    private async Task LoadAsync()
    {
        try
        {
            if (IsPurchase)
            {
                // Suppliers are offered sorted by company name.
                Suppliers = (await _suppliers.GetSuppliersAsync())
                    .Select(s => new PartyOption(s.Id, s.CompanyName)).OrderBy(s => s.Name).ToList();
                // An edited invoice's own supplier wins over the one the context proposes.
                var supplierId = _context.Invoice?.SupplierId ?? _context.SupplierId;
                // Setting the supplier also triggers the order load through the subscription in
                // the constructor.
                EditSupplier = Suppliers.FirstOrDefault(s => s.Id == supplierId);
            }
            else
            {
                Clients = (await _clients.GetAllClientsWithNoIncludeAsync())
                    .Select(c => new PartyOption(c.Id, c.FullName)).OrderBy(c => c.Name).ToList();
                // A new sale has no client id, so no client is preselected.
                EditClient = Clients.FirstOrDefault(c => c.Id == _context.Invoice?.ClientId);
            }
            LineAccounts = (await _accounts.GetChartAsync())
                .Select(a => new AccountOption(a.Id, a.Code, a.Name)).OrderBy(a => a.Code).ToList();
            this.RaisePropertyChanged(nameof(HasLineAccounts));
            var lines = _context.Invoice?.Lines ?? [];
            // Accounts are matched to rows by position, bounded by both counts, so this holds only
            // while the rows still mirror the invoice's lines.
            for (var i = 0; i < lines.Count && i < Lines.Count; i++)
                Lines[i].Account = LineAccounts.FirstOrDefault(a => a.Id == lines[i].AccountId);

            // A handed-over supplier document is read at once, an AI import starts by picking one;
            // neither runs where the assistant is not available.
            if (IsPurchase && Intake.IsAvailable)
            {
                if (_context.Document is { } handover)
                    await Intake.ReadAsync(handover.FileName, handover.Content, handover.MediaType);
                else if (_context.PurchaseImport)
                    Intake.PickCommand.Execute().Subscribe();
            }
        }
        catch (Exception ex)
        {
            EditorError = ex.Message;
        }
    }

    private void UpdateTotals()
    {
        // Totals add rounded line values, so they may differ by cents from rounding the sum.
        var excl = Lines.Sum(l => l.AmountExclTax);
        var tax = Lines.Sum(l => l.TaxAmount);
        DraftExclTaxText = Money.Exact(excl);
        DraftTaxText = Money.Exact(tax);
        DraftTotalText = Money.Exact(excl + tax);
        this.RaisePropertyChanged(nameof(TotalsCheckText));
        // The panel depends on the draft total, so each total change requests a new panel without
        // waiting for it.
        _ = RefreshPanelAsync();
    }

    private async Task LoadOrdersAsync(PartyOption? supplier)
    {
        // Sales have no orders, and no supplier means nothing to list.
        if (IsSale || supplier is null) return;
        try
        {
            // Each call takes its own service instance, and only the first 100 of the supplier's
            // orders are offered.
            var page = await ApplicationServiceProvider.CreatePerCallService<IPurchaseOrderAppService>().GetPagedAsync(new PagedPurchaseOrderRequestDto { SupplierId = supplier.Id, MaxResultCount = 100 });
            PurchaseOrders = page.Items.Select(o => new OrderOption(o.Id, $"{o.Number ?? "—"} — {o.Subject}")).ToList();
            // The current choice is kept if the new list still has it; otherwise the invoice's
            // order, then the context's. An order missing from the list leaves no selection.
            var orderId = EditPurchaseOrder?.Id ?? _context.Invoice?.PurchaseOrderId ?? _context.PurchaseOrderId;
            EditPurchaseOrder = PurchaseOrders.FirstOrDefault(o => o.Id == orderId);
        }
        catch (Exception ex)
        {
            EditorError = ex.Message;
        }
    }

    private async Task RefreshPanelAsync()
    {
        // Without an order there is nothing to reconcile against, so the panel is hidden.
        if (EditPurchaseOrder is not { } order)
        {
            HasPanel = false;
            return;
        }
        try
        {
            // Sends the draft's total including tax and, when editing, the invoice's own id.
            var panel = await ApplicationServiceProvider.CreatePerCallService<IInvoiceReconciliationAppService>().GetPanelAsync(order.Id, Lines.Sum(l => l.AmountExclTax + l.TaxAmount), _context.Invoice?.Id);
            // Covered is green, Warn is gold, and any other level is red.
            var accent = panel.Level switch
            {
                ReconciliationLevel.Covered => "GreenBrush",
                ReconciliationLevel.Warn => "GoldBrush",
                _ => "RedBrush"
            };
            PanelBgKey = ChipPalette.Soft(accent);
            PanelFgKey = ChipPalette.Strong(accent);
            PanelGapText = $"{LanguageLocalizer.Instance["ApprovalGap"]} {Money.Exact(panel.Gap)} ({Percent.Format(panel.GapPercent, 1)})";
            PanelSummary = string.Format(LanguageLocalizer.Instance["ReconPanelSummaryFormat"], panel.OrderNumber,
                Money.Exact(panel.OrderTotal), Money.Exact(panel.ValidatedTotal), Money.Exact(panel.AlreadyBilled), Money.Exact(panel.Available));
            HasPanel = true;
        }
        catch (Exception ex)
        {
            EditorError = ex.Message;
        }
    }

    /// <summary>Puts what the document says in the fields and lines, each with its mark.</summary>
    private async Task ApplyDocumentAsync(PurchaseDocumentExtraction document)
    {
        // The flag keeps the constructor's subscriptions from clearing marks while the reading
        // fills the fields; finally resets it even if a step throws.
        _applyingDocument = true;
        try
        {
            DocumentNote = Join(Warning(document, "AiDocUnknownKind"), Warning(document, "AiDocMissingNumber"), Warning(document, "AiDocMissingDate"));
            // The match runs against a fresh read of the suppliers, but the selection comes from
            // the picker list.
            var fiches = (await _suppliers.GetSuppliersAsync()).Select(s => new SupplierFiche(s.Id, s.CompanyName, s.Tva)).ToList();
            var match = SupplierLookup.Match(document, fiches);
            // A match that the picker list does not hold leaves the previous supplier selected.
            EditSupplier = Suppliers.FirstOrDefault(s => s.Id == match) ?? EditSupplier;
            // The mark is set only when the selection really is the matched supplier.
            SupplierFromDocument = match is not null && EditSupplier?.Id == match;
            // Only fields the extraction reports as read are filled and marked; the others keep
            // their current values.
            if (document.WasRead("numero"))
            {
                EditSupplierReference = document.DocumentNumber!;
                ReferenceFromDocument = true;
            }
            if (document.WasRead("date"))
            {
                EditDate = document.DocumentDate;
                DateFromDocument = true;
            }
            if (document.WasRead("echeance"))
            {
                EditDueDate = document.DueDate;
                DueDateFromDocument = true;
            }
            // A reading without lines keeps the user's table.
            if (document.Lines.Count > 0)
            {
                // Read lines replace every row. Missing values default to quantity 1, price 0 and
                // rate 19, and the rows carry no account.
                Lines.Clear();
                Lines.AddRange(document.Lines.Select(read => new InvoiceLineEditor
                {
                    Description = read.Designation ?? string.Empty,
                    Quantity = read.Quantity ?? 1,
                    UnitPrice = read.UnitPrice ?? 0,
                    VatRate = read.VatRate ?? 19,
                    HasGap = read.HasGap
                }));
            }
            // The gap note appears when any read line has a gap.
            LinesNote = Join(Warning(document, "AiDocMissingLines"), Warning(document, "AiDocVatRateDropped"),
                document.Lines.Any(line => line.HasGap) ? LanguageLocalizer.Instance["AiDocLineGap"] : null);
            TotalsNote = Join(Warning(document, "AiDocTotalsMismatch"), Warning(document, "AiDocLinesMismatch"));
            // The printed total is stored before UpdateTotals so that the totals check text is
            // refreshed with it.
            _documentTotalInclTax = document.TotalInclTax;
            UpdateTotals();
            // Marks are counted after every fill. For example, a reading that fills the supplier
            // and the date sets 2; a later hand edit of the date leaves 1, and the save then
            // records Amended.
            _proposedMarks = CurrentMarks();
        }
        finally
        {
            _applyingDocument = false;
        }
    }

    private async Task SelectCreatedSupplierAsync(CreatedSupplier created)
    {
        // The list is read again so that the supplier just created appears in the picker.
        Suppliers = (await _suppliers.GetSuppliersAsync())
            .Select(s => new PartyOption(s.Id, s.CompanyName)).OrderBy(s => s.Name).ToList();
        // The flag keeps the subscription on EditSupplier from clearing the mark this selection
        // sets.
        _applyingDocument = true;
        EditSupplier = Suppliers.FirstOrDefault(s => s.Id == created.Id);
        SupplierFromDocument = EditSupplier is not null;
        _applyingDocument = false;
    }

    /// <summary>The user dropped the document: its notes go, the fields it filled stay.</summary>
    private void ForgetDocument()
    {
        // Notes go and the check against the printed total stops, but the filled fields and their
        // marks stay.
        DocumentNote = LinesNote = TotalsNote = string.Empty;
        SupplierLookup.Forget();
        _documentTotalInclTax = null;
        UpdateTotals();
    }

    /// <summary>
    /// Counts from 0 to 4, one for each field the document can fill.
    /// </summary>
    private int CurrentMarks() => (SupplierFromDocument ? 1 : 0) + (DateFromDocument ? 1 : 0)
        + (DueDateFromDocument ? 1 : 0) + (ReferenceFromDocument ? 1 : 0);

    /// <summary>
    /// Returns null when the extraction did not raise the key, so Join drops it.
    /// </summary>
    private static string? Warning(PurchaseDocumentExtraction document, string key)
        => document.Warnings.Contains(key) ? LanguageLocalizer.Instance[key] : null;

    /// <summary>
    /// Empty notes are skipped: "a", null and "b" give "a b".
    /// </summary>
    private static string Join(params string?[] notes) => string.Join(" ", notes.Where(n => !string.IsNullOrEmpty(n)));

    /// <summary>
    /// Checks the party and the lines, saves the draft and closes the panel with it; a refusal of
    /// the service stays on the panel as the editor error.
    /// </summary>
    public async Task SaveAsync()
    {
        // && binds tighter than ||, so each direction is checked only for its own party.
        if (IsSale && EditClient is null || IsPurchase && EditSupplier is null)
        {
            EditorError = LanguageLocalizer.Instance[IsSale ? "ClientRequired" : "SupplierRequired"];
            return;
        }
        // A row with no description and no price is dropped, even with a quantity; a row with
        // either one is kept.
        var lines = Lines.Where(l => !string.IsNullOrWhiteSpace(l.Description) || (l.UnitPrice ?? 0) != 0).ToList();
        if (lines.Count == 0)
        {
            EditorError = LanguageLocalizer.Instance["InvoiceLinesRequired"];
            return;
        }
        try
        {
            // Guid.Empty marks a new draft; an edit sends the invoice's id.
            Saved = await _invoices.SaveDraftAsync(new SaveInvoiceDto
            {
                Id = _context.Invoice?.Id ?? Guid.Empty,
                Direction = IsPurchase ? InvoiceDirection.Purchase : InvoiceDirection.Sale,
                ClientId = IsSale ? EditClient!.Id : null,
                SupplierId = IsPurchase ? EditSupplier!.Id : null,
                SupplierReference = IsPurchase ? EditSupplierReference : null,
                Date = EditDate ?? DateTime.Today,
                DueDate = EditDueDate,
                Notes = EditNotes,
                PurchaseOrderId = EditPurchaseOrder?.Id ?? _context.Invoice?.PurchaseOrderId ?? _context.PurchaseOrderId,
                OffMarket = EditOffMarket,
                OffMarketReason = EditOffMarket ? EditOffMarketReason : null,
                Lines = lines.Select(l => l.ToDto()).ToList()
            });
            EditorError = string.Empty;
            // Fewer marks than the reading set means the user reworked its fields. With no reading
            // both counts are 0, and Accepted is passed.
            Intake.RecordDecision(CurrentMarks() < _proposedMarks ? AiDecision.Amended : AiDecision.Accepted);
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // A refused save keeps the panel open, leaves Saved unchanged and records no decision.
            EditorError = ex.Message;
        }
    }
}
