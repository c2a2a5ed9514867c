using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Ai;
using CytaVex.Clients.Dtos;
using CytaVex.Carriers;
using CytaVex.Purchases;
using CytaVex.Allocations;
using CytaVex.Projects;
using CytaVex.Suppliers;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls.Ai;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.ViewModels.Interfaces;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>Editor of a draft purchase order</summary>
public class AddEditPurchaseOrderViewModel : LazyLoadedViewModelBase
{
    private readonly IPurchaseOrderAppService _orders;
    private readonly IProjectAppService _projects;
    private readonly ISupplierAppService _suppliers;
    private readonly IVatRateService _rates;
    private readonly IFrameworkContractService _frameworks;
    private readonly IAllocationRegistry _allocations;
    private readonly PurchaseOrderDto? _edit;
    private readonly PurchaseOrderDto? _amendmentOf;
    private readonly PurchaseOrderPrefill? _prefill;
    private readonly bool _startFromDocument;
    private readonly SupplierDocumentHandover? _handover;

    /// <summary>
    /// True while a document's reading is being put in the fields: those changes are the reading's doing,
    /// not the user's, and must not mark the corresponding field as reworked.
    /// </summary>
    private bool _applyingDocument;

    /// <summary>The total the document itself printed, to be cross-checked against the draft's own addition.</summary>
    private decimal? _documentTotalInclTax;

    /// <summary>How many marks the reading proposed; fewer at save time means the user reworked it.</summary>
    private int _proposedMarks;

    // The source order's framework, applied once the supplier's frameworks are loaded.
    private Guid? _pendingFrameworkId;

    /// <summary>The source order's or the prefill's allocation, applied once the carrier's allocations are loaded.</summary>
    private AllocationRef? _pendingAllocation;

    public AddEditPurchaseOrderViewModel(IPurchaseOrderAppService orders,
        IProjectAppService projects,
        ISupplierAppService suppliers,
        IVatRateService rates,
        IFrameworkContractService frameworks,
        IAllocationRegistry allocations,
        IPurchaseDocumentExtractor documents,
        ISupplierFromDocumentFactory supplierCreation,
        PurchaseOrderEditorContext? context = null)
    {
        _frameworks = frameworks;
        _allocations = allocations;
        _rates = rates;
        Intake = new PurchaseDocumentIntake(documents);
        Intake.Extracted += ApplyDocumentAsync;
        Intake.Forgotten += ForgetDocument;
        SupplierLookup = new SupplierFromDocument(supplierCreation);
        SupplierLookup.Created += SelectCreatedSupplierAsync;

        // A field the user fills by hand leaves the mark at once; one refilled by an application of
        // the reading is the reading's doing and must not count.
        this.WhenAnyValue(x => x.EditSupplier).Skip(1).Subscribe(_ => { if (!_applyingDocument) SupplierFromDocument = false; });
        // Skip(1) drops the value WhenAnyValue emits on subscription, so building the editor
        // clears no mark.
        this.WhenAnyValue(x => x.EditSubject).Skip(1).Subscribe(_ => { if (!_applyingDocument) SubjectFromDocument = false; });
        this.WhenAnyValue(x => x.EditRetention).Skip(1).Subscribe(_ => { if (!_applyingDocument) RetentionFromDocument = false; RaiseDraftTotals(); });
        // The basis carries no document mark. Changing it only changes the retention amount, so
        // the totals are raised again.
        this.WhenAnyValue(x => x.EditRetentionBasis).Skip(1).Subscribe(_ => RaiseDraftTotals());
        this.WhenAnyValue(x => x.EditDelay).Skip(1).Subscribe(_ => { if (!_applyingDocument) DelayFromDocument = false; });
        this.WhenAnyValue(x => x.EditFramework).Subscribe(_ => this.RaisePropertyChanged(nameof(FrameworkRemainingText)));

        // The agreements are the chosen supplier's own — fetched when the supplier changes.
        this.WhenAnyValue(x => x.EditSupplier)
            .Subscribe(supplier => _ = LoadFrameworksAsync(supplier?.Id));

        // And the allocations for the chosen carrier come from the registry.
        this.WhenAnyValue(x => x.EditCarrier)
            .Subscribe(carrier => _ = LoadAllocationsAsync(carrier));
        _orders = orders;
        _projects = projects;
        _suppliers = suppliers;
        _edit = context?.Edit;
        _amendmentOf = context?.AmendmentOf;
        _prefill = context?.Prefill;
        _startFromDocument = context?.StartFromDocument ?? false;
        _handover = context?.Document;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() =>
        {
            // Closing without saving records the reading as rejected.
            Intake.RecordDecision(AiDecision.Rejected);
            SlidingContentService.Instance.CloseSlidingContent<AddEditPurchaseOrderViewModel>();
        });
        AddLineCommand = ReactiveCommand.Create(() => Lines.Add(NewLine()));
        RemoveLineCommand = ReactiveCommand.Create<PurchaseLineEditor>(line =>
        {
            Lines.Remove(line);
            // Removing a line changes the sums, but no line event reports it, so the totals are
            // raised here.
            RaiseDraftTotals();
        });
        BeginLoading();
    }

    /// <summary>True when the editor drafts an amendment of an existing order.</summary>
    public bool IsAmendmentEditor => _amendmentOf is not null;

    /// <summary>What a supplier's document says, read where it is dropped, put next to the controls it fills.</summary>
    public PurchaseDocumentIntake Intake { get; }

    /// <summary>The supplier search the document brings when the heading carried none the firm knows.</summary>
    public SupplierFromDocument SupplierLookup { get; }

    /// <summary>The reading in words: what the document is, what did not stand on it.</summary>
    [Reactive] public string DocumentNote { get; set; } = string.Empty;

    /// <summary>The lines table's caveat — one line missing, several, a gap on one.</summary>
    [Reactive] public string LinesNote { get; set; } = string.Empty;

    /// <summary>The totals' caveat: the document's own addition against the draft's, the currency not the firm's.</summary>
    [Reactive] public string TotalsNote { get; set; } = string.Empty;

    /// <summary>The supplier comes from the document, until the user changes him.</summary>
    [Reactive] public bool SupplierFromDocument { get; set; }

    /// <summary>The subject comes from the document, until the user changes it.</summary>
    [Reactive] public bool SubjectFromDocument { get; set; }

    /// <summary>The retention comes from the document, until the user changes it.</summary>
    [Reactive] public bool RetentionFromDocument { get; set; }

    /// <summary>The delay comes from the document, until the user changes it.</summary>
    [Reactive] public bool DelayFromDocument { get; set; }

    /// <summary>The printed grand total against what the draft adds up to — a gap, out loud.</summary>
    public string TotalsCheckText
    {
        get
        {
            // A gap of up to one cent is tolerated, because the draft rounds VAT line by line.
            // Printed 1200.00 against a draft of 1199.99 shows nothing; against 1199.98 it shows
            // the check.
            if (_documentTotalInclTax is not { } printed
                || Math.Abs(printed - (DraftExclTax + DraftVat)) <= 0.01m)
            {
                return string.Empty;
            }

            return string.Format(LanguageLocalizer.Instance["AiDocTotalsCheckFormat"],
                Money.Exact(printed),
                Money.Exact(DraftExclTax + DraftVat));
        }
    }

    private async Task ApplyDocumentAsync(PurchaseDocumentExtraction document)
    {
        // The flag is raised for the whole application and lowered in the finally block, so a
        // failure partway through the reading still lets later edits by the user clear the marks.
        _applyingDocument = true;
        try
        {
            DocumentNote = Join(
                document.Kind == PurchaseDocumentKind.NotAnOrder
                    ? string.Format(LanguageLocalizer.Instance["AiDocNotAnOrder"],
                        LanguageLocalizer.Instance[PurchaseDocumentIntake.KindKey(document.Kind)])
                    : null,
                Warning(document, "AiDocUnknownKind"),
                Warning(document, "AiDocMissingNumber"),
                Warning(document, "AiDocMissingDate"));

            // If the supplier register cannot be read, the match runs against an empty list
            // instead of failing the reading.
            var match = SupplierLookup.Match(document, await FichesAsync());
            // A match counts only if that supplier is also in the loaded list. Otherwise the mark
            // is cleared, but whatever supplier was already picked stays.
            if (match is { } supplierId && Suppliers.FirstOrDefault(supplier => supplier.Id == supplierId) is { } found)
            {
                EditSupplier = found;
                SupplierFromDocument = true;
            }
            else
            {
                SupplierFromDocument = false;
            }

            // WasRead is what makes the null-forgiving access below hold. A field the document did
            // not give keeps its current value and its mark.
            if (document.WasRead("objet"))
            {
                EditSubject = document.Subject!;
                SubjectFromDocument = true;
            }

            if (document.WasRead("retenue"))
            {
                EditRetention = document.RetentionPercent!.Value;
                RetentionFromDocument = true;
            }

            if (document.WasRead("delai"))
            {
                EditDelay = document.ExecutionDelay!;
                DelayFromDocument = true;
            }

            // Lines are replaced only when the document lists some, so a reading without lines
            // keeps the user's table.
            if (document.Lines.Count > 0)
            {
                Lines = new ObservableCollection<PurchaseLineEditor>(document.Lines.Select(read =>
                {
                    var line = NewLine();
                    line.Designation = read.Designation ?? string.Empty;
                    // Values the document left out get defaults: quantity 1, price 0, VAT 19%. The
                    // line is flagged as read, so its gap can be shown.
                    line.Quantity = read.Quantity ?? 1;
                    line.Unit = read.Unit ?? string.Empty;
                    line.UnitPrice = read.UnitPrice ?? 0;
                    line.VatRate = read.VatRate ?? 19;
                    line.IsFromDocument = true;
                    line.HasGap = read.HasGap;
                    return line;
                }));
            }

            LinesNote = Join(
                Warning(document, "AiDocMissingLines"),
                Warning(document, "AiDocVatRateDropped"),
                document.Lines.Any(line => line.HasGap) ? LanguageLocalizer.Instance["AiDocLineGap"] : null);

            TotalsNote = Join(
                Warning(document, "AiDocForeignCurrency"),
                Warning(document, "AiDocTotalsMismatch"),
                Warning(document, "AiDocLinesMismatch"));

            // Stored before the totals are raised, so the cross-check reads the new printed total.
            _documentTotalInclTax = document.TotalInclTax;
            RaiseDraftTotals();
            // Counted only after every mark has been set, so this is the number of fields and
            // lines the reading filled. At save, any count below it is recorded as an amendment.
            _proposedMarks = CurrentMarks();
        }
        finally
        {
            _applyingDocument = false;
        }
    }

    private async Task<IReadOnlyList<SupplierFiche>> FichesAsync()
    {
        try
        {
            return (await _suppliers.GetSuppliersAsync())
                .Select(fiche => new SupplierFiche(fiche.Id, fiche.CompanyName, fiche.Tva))
                .ToList();
        }
        catch (Exception)
        {
            return Array.Empty<SupplierFiche>();
        }
    }

    private async Task SelectCreatedSupplierAsync(CreatedSupplier created)
    {
        // Reloaded rather than fabricated by hand.
        var suppliers = await _suppliers.GetShortSuppliersListAsync();
        // The list is reloaded before selecting, because the new supplier is not in the old one.
        Suppliers = suppliers.OrderBy(s => s.Name).ToList();

        // A supplier created from the document counts as the reading's choice, so selecting it
        // must not clear the mark the way a manual pick would.
        _applyingDocument = true;
        try
        {
            EditSupplier = Suppliers.FirstOrDefault(supplier => supplier.Id == created.Id);
            SupplierFromDocument = EditSupplier is not null;
        }
        finally
        {
            _applyingDocument = false;
        }
    }

    private void ForgetDocument()
    {
        // Only the notes and the printed total are dropped. Fields and lines already filled stay
        // as they are, with their marks.
        DocumentNote = string.Empty;
        LinesNote = string.Empty;
        TotalsNote = string.Empty;
        SupplierLookup.Forget();
        _documentTotalInclTax = null;
        RaiseDraftTotals();
    }

    /// <summary>
    /// One mark per document-filled field, plus one per line taken from the document.
    /// </summary>
    private int CurrentMarks() => (SupplierFromDocument ? 1 : 0) + (SubjectFromDocument ? 1 : 0)
        + (RetentionFromDocument ? 1 : 0) + (DelayFromDocument ? 1 : 0)
        + Lines.Count(line => line.IsFromDocument);

    /// <summary>
    /// Only a lower count counts as rework. A field the user clears and the reading never filled
    /// leaves the count unchanged.
    /// </summary>
    private bool WasReworked() => CurrentMarks() < _proposedMarks;

    private static string? Warning(PurchaseDocumentExtraction document, string key)
        => document.Warnings.Contains(key) ? LanguageLocalizer.Instance[key] : null;

    /// <summary>
    /// Empty or null notes are skipped, so no blank lines appear between the remaining ones.
    /// </summary>
    private static string Join(params string?[] notes)
        => string.Join(Environment.NewLine, notes.Where(note => !string.IsNullOrEmpty(note)));

    public string EditorTitle => _amendmentOf is not null
        ? LanguageLocalizer.Instance["PoAmendmentOf"] + " " + _amendmentOf.Number
        : _edit is null ? LanguageLocalizer.Instance["PoNew"] : LanguageLocalizer.Instance["PoEdit"];

    [Reactive] public List<SelectItemDto> Projects { get; set; } = [];
    [Reactive] public CarrierRef? EditCarrier { get; set; }
    [Reactive] public List<SelectItemDto> Suppliers { get; set; } = [];
    [Reactive] public SelectItemDto? EditProject { get; set; }
    [Reactive] public SelectItemDto? EditSupplier { get; set; }

    /// <summary>The supplier's frameworks — one drafts against, the rest wait behind the combobox.</summary>
    [Reactive] public List<FrameworkContractDto> FrameworkContracts { get; set; } = [];

    /// <summary>The picked framework, or none (a one-off order).</summary>
    [Reactive] public FrameworkContractDto? EditFramework { get; set; }

    /// <summary>Whether the supplier has any framework to draft against.</summary>
    public bool HasFrameworkContracts => FrameworkContracts.Count > 0;

    /// <summary>What the chosen framework has left against its ceiling.</summary>
    public string FrameworkRemainingText => EditFramework is null
        ? string.Empty
        : string.Format(LanguageLocalizer.Instance["FrameworkRemainingFormat"],
            Money.Format(EditFramework.Remaining),
            Money.Format(EditFramework.Ceiling),
            EditFramework.Percent.ToString("0.#"));

    private async Task LoadFrameworksAsync(Guid? supplierId)
    {
        try
        {
            FrameworkContracts = supplierId is { } id
                ? await _frameworks.GetForSupplierAsync(id)
                : [];
        }
        catch (Exception)
        {
            // An unreachable agreement register is not an unusable order: one-offs stay draftable.
            FrameworkContracts = [];
        }

        // The source order's framework, once; failing that, the one already picked.
        var wanted = _pendingFrameworkId ?? EditFramework?.Id;
        // A pending framework from the source order wins once and is then cleared. Later supplier
        // changes keep the current pick only if the new supplier has it, and otherwise leave none.
        EditFramework = FrameworkContracts.FirstOrDefault(c => c.Id == wanted);
        _pendingFrameworkId = null;
        this.RaisePropertyChanged(nameof(HasFrameworkContracts));
        this.RaisePropertyChanged(nameof(FrameworkRemainingText));
    }

    /// <summary>The carrier's allocations, as found by the registry.</summary>
    [Reactive] public List<AllocationOption> Allocations { get; set; } = [];

    /// <summary>The picked allocation, or none — the order then carries its carrier alone.</summary>
    [Reactive] public AllocationOption? EditAllocation { get; set; }

    /// <summary>Whether there is any allocation to choose from.</summary>
    public bool HasAllocations => Allocations.Count > 0;

    private async Task LoadAllocationsAsync(CarrierRef? carrier)
    {
        try
        {
            Allocations = carrier is { } c
                ? [.. await _allocations.SearchAsync(c, string.Empty)]
                : [];
        }
        catch (Exception)
        {
            // The register unreadable is not an unusable order: the carrier alone stays enough.
            Allocations = [];
        }

        // The source order's or the prefill's allocation, once; failing that, the one already picked.
        var wanted = _pendingAllocation ?? EditAllocation?.Allocation;
        // The same rule applies to allocations: the pending one is tried once, then the current
        // pick survives only if the new carrier offers it.
        EditAllocation = Allocations.FirstOrDefault(option => option.Allocation == wanted);
        _pendingAllocation = null;
        this.RaisePropertyChanged(nameof(HasAllocations));
    }
    [Reactive] public string EditSubject { get; set; } = string.Empty;
    [Reactive] public decimal EditRetention { get; set; } = 5;
    [Reactive] public RetentionBasisOption EditRetentionBasis { get; set; } = RetentionBasisOption.All[0];
    public IReadOnlyList<RetentionBasisOption> RetentionBases { get; } = RetentionBasisOption.All;
    [Reactive] public string EditDelay { get; set; } = string.Empty;
    [Reactive] public decimal EditTolerance { get; set; }
    [Reactive] public string EditNotes { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<PurchaseLineEditor> Lines { get; set; } = [];
    [Reactive] public string? EditorError { get; set; } = string.Empty;
    public bool HasEditorError => !string.IsNullOrEmpty(EditorError);
    [Reactive] public IReadOnlyList<int> Rates { get; set; } = [];

    public decimal DraftExclTax => Lines.Sum(l => l.AmountExclTax);
    /// <summary>
    /// VAT is rounded per line, half away from zero, before summing. A 12.50 line at 19% gives
    /// 2.375, which counts as 2.38.
    /// </summary>
    public decimal DraftVat => Lines.Sum(l => Math.Round(l.AmountExclTax * l.VatRate / 100, 2, MidpointRounding.AwayFromZero));
    public string DraftExclTaxText => Money.Exact(DraftExclTax);
    public string DraftVatText => Money.Exact(DraftVat);
    public string DraftTotalText => Money.Exact(DraftExclTax + DraftVat);
    /// <summary>
    /// The base is the amount excluding tax or including it, depending on the chosen basis. With
    /// 1000.00 excluding tax, 190.00 VAT and 5% on the amount including tax, the retention is
    /// 59.50.
    /// </summary>
    public string DraftRetentionText => Money.Exact(Math.Round(
        (EditRetentionBasis.Value == RetentionBasis.ExclTax ? DraftExclTax : DraftExclTax + DraftVat) * EditRetention / 100,
        2, MidpointRounding.AwayFromZero));

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> AddLineCommand { get; }
    public ReactiveCommand<PurchaseLineEditor, Unit> RemoveLineCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        // The rates valid on the day the edited order was drafted, today's for a new one.
        var rates = await _rates.GetRatesOnAsync(_edit?.CreationTime ?? DateTime.Today);
        Rates = rates;

        // Projects, sorted by name.
        var projects = await _projects.GetShortProjectListAsync();
        Projects = projects.OrderBy(p => p.Name).ToList();

        // Suppliers, sorted by name.
        var suppliers = await _suppliers.GetShortSuppliersListAsync();
        Suppliers = suppliers.OrderBy(s => s.Name).ToList();

        // The edited order, or the order an amendment replaces.
        var source = _edit ?? _amendmentOf;
        // Set before EditCarrier is assigned: the carrier change looks the allocation up at once.
        _pendingAllocation = source?.Allocation ?? _prefill?.Allocation;
        EditCarrier = CarrierRef.Of(source?.CarrierType, source?.CarrierId) ?? _prefill?.Carrier;
        // Set before EditSupplier is assigned, so the framework load that the supplier change
        // triggers can pick it up.
        _pendingFrameworkId = source?.FrameworkContractId;
        // The supplier comes from the source order first, then from the prefill. If that id is not
        // in the list, no supplier is selected.
        EditSupplier = Suppliers.FirstOrDefault(s => s.Id == (source?.SupplierId ?? _prefill?.SupplierId));

        // The subject comes from the edited order first. An amendment gets a prefixed copy of the
        // original's subject, and a new order takes the prefill's subject or stays empty.
        EditSubject = _edit?.Subject
            ?? (_amendmentOf is null ? _prefill?.Subject ?? string.Empty : "Avenant — " + _amendmentOf.Subject);
        // Retention and tolerance carry over from an amended order too. Defaults are 5% on the
        // amount including tax and no tolerance.
        EditRetention = source?.RetentionPercent ?? 5;
        EditRetentionBasis = RetentionBasisOption.Of(source?.RetentionBasis ?? RetentionBasis.InclTax);
        // Delay, notes and lines come only from an edited order. An amendment or a new order
        // starts with them empty and one blank line.
        EditDelay = _edit?.ExecutionDelay ?? string.Empty;
        EditTolerance = source?.SettlementTolerance ?? 0;
        EditNotes = _edit?.Notes ?? string.Empty;
        Lines = _edit is null
            ? [NewLine()]
            : new ObservableCollection<PurchaseLineEditor>(_edit.Lines.Select(l =>
            {
                var line = NewLine();
                line.Designation = l.Designation;
                line.Quantity = l.Quantity;
                line.Unit = l.Unit ?? string.Empty;
                line.UnitPrice = l.UnitPrice;
                line.VatRate = l.VatRate;
                return line;
            }));
        RaiseDraftTotals();

        // Marked loaded before reading a document, so the lists the reading selects from are
        // already filled.
        Loaded(true);

        // A document handed over is read at once; otherwise the editor may open by picking one.
        if (_handover is not null && Intake.IsAvailable)
        {
            await Intake.ReadAsync(_handover.FileName, _handover.Content, _handover.MediaType);
        }
        else if (_startFromDocument && Intake.IsAvailable)
        {
            // The command runs only once subscribed, so Subscribe is what actually opens the
            // picker.
            Intake.PickCommand.Execute().Subscribe();
        }
    }

    private async Task SaveAsync()
    {
        EditorError = string.Empty;
        try
        {
            await _orders.SaveDraftAsync(new CreatePurchaseOrderDto
            {
                Id = _edit?.Id,
                Carrier = EditCarrier,
                SupplierId = EditSupplier?.Id ?? Guid.Empty,
                Subject = EditSubject,
                ConstructionTaskId = _prefill?.ConstructionTaskId,
                Allocation = EditAllocation?.Allocation,
                RetentionPercent = EditRetention,
                RetentionBasis = EditRetentionBasis.Value,
                ExecutionDelay = string.IsNullOrWhiteSpace(EditDelay) ? null : EditDelay.Trim(),
                SettlementTolerance = EditTolerance,
                AmendmentOfId = _amendmentOf?.Id,
                FrameworkContractId = EditFramework?.Id,
                Notes = string.IsNullOrWhiteSpace(EditNotes) ? null : EditNotes.Trim(),
                Lines = Lines.Select(l => new PurchaseOrderLineDto
                {
                    Designation = l.Designation,
                    Quantity = l.Quantity,
                    Unit = string.IsNullOrWhiteSpace(l.Unit) ? null : l.Unit.Trim(),
                    UnitPrice = l.UnitPrice,
                    VatRate = l.VatRate,
                }).ToList()
            });

            // The review trace: accepted as read, reworked, or rejected outright — whatever the user did.
            Intake.RecordDecision(WasReworked() ? AiDecision.Amended : AiDecision.Accepted);

            SlidingContentService.Instance.CloseSlidingContent<AddEditPurchaseOrderViewModel>(this);
        }
        catch (Exception ex)
        {
            EditorError = ex.Message;
            this.RaisePropertyChanged(nameof(HasEditorError));
        }
    }

    private PurchaseLineEditor NewLine()
    {
        var line = new PurchaseLineEditor();
        // Every line, hand-added or read, reports its own recalculation, so the totals follow
        // edits inside the table.
        line.Recalculated += RaiseDraftTotals;
        return line;
    }

    private void RaiseDraftTotals()
    {
        // TotalsCheckText is included because it depends on the same sums.
        foreach (var p in new[] { nameof(DraftExclTaxText), nameof(DraftVatText), nameof(DraftTotalText), nameof(DraftRetentionText), nameof(TotalsCheckText) })
        {
            this.RaisePropertyChanged(p);
        }
    }
}
