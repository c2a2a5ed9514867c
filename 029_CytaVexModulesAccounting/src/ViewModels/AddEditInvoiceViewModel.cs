using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Accounting;
using DynamicData;
using DynamicData.Binding;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>A client or supplier offered in the editor's pickers.</summary>
public sealed record PartyOption(Guid Id, string Name)
{
    public override string ToString() => Name;
}

/// <summary>One line of the invoice being edited; the amounts follow quantity, price and rate.</summary>
public sealed class InvoiceLineEditor : ReactiveObject
{
    [Reactive] public string Description { get; set; } = string.Empty;
    [Reactive] public decimal? Quantity { get; set; } = 1;
    [Reactive] public decimal? UnitPrice { get; set; }
    [Reactive] public int VatRate { get; set; }
    [Reactive] public AccountOption? Account { get; set; }

    public decimal AmountExclTax => Math.Round((Quantity ?? 0) * (UnitPrice ?? 0), 2);
    public decimal TaxAmount => Math.Round(AmountExclTax * VatRate / 100m, 2);
    public string AmountText => Money.Exact(AmountExclTax);
    public bool HasGap => false;

    public InvoiceLineEditor()
    {
        this.WhenAnyValue(x => x.Quantity, x => x.UnitPrice, x => x.VatRate)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(AmountExclTax));
                this.RaisePropertyChanged(nameof(AmountText));
            });
    }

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

    public AddEditInvoiceViewModel(IInvoiceAppService invoices, IClientAppService clients,
        ISupplierAppService suppliers, IAccountAppService accounts, InvoiceEditorContext context)
    {
        _invoices = invoices;
        _clients = clients;
        _suppliers = suppliers;
        _accounts = accounts;
        _context = context;
        IsPurchase = context.Purchase;

        var edit = context.Invoice;
        EditDate = edit?.Date ?? DateTime.Today;
        EditDueDate = edit?.DueDate;
        EditSupplierReference = edit?.SupplierReference ?? string.Empty;
        EditNotes = edit?.Notes ?? string.Empty;
        EditOffMarket = edit?.OffMarket ?? false;
        EditOffMarketReason = edit?.OffMarketReason ?? string.Empty;
        Lines = new ObservableCollection<InvoiceLineEditor>((edit?.Lines ?? []).Select(l => new InvoiceLineEditor
        {
            Description = l.Description,
            Quantity = l.Quantity,
            UnitPrice = l.UnitPrice,
            VatRate = l.VatRate
        }));
        if (Lines.Count == 0)
            Lines.Add(new InvoiceLineEditor());

        AddLineCommand = ReactiveCommand.Create(() => { Lines.Add(new InvoiceLineEditor()); UpdateTotals(); });
        RemoveLineCommand = ReactiveCommand.Create<InvoiceLineEditor>(line => { Lines.Remove(line); UpdateTotals(); });
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditInvoiceViewModel>(null));

        Lines.ToObservableChangeSet().AutoRefresh().Subscribe(_ => UpdateTotals());
        _ = LoadAsync();
    }

    public bool IsPurchase { get; }
    public bool IsSale => !IsPurchase;
    public bool IsEdit => _context.Invoice is not null;
    public string EditorTitle => LanguageLocalizer.Instance[IsEdit ? "EditInvoice" : "NewInvoice"];

    public IReadOnlyList<int> Rates { get; } = [0, 5, 9, 19];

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
                Suppliers = (await _suppliers.GetSuppliersAsync())
                    .Select(s => new PartyOption(s.Id, s.CompanyName)).OrderBy(s => s.Name).ToList();
                var supplierId = _context.Invoice?.SupplierId ?? _context.SupplierId;
                EditSupplier = Suppliers.FirstOrDefault(s => s.Id == supplierId);
            }
            else
            {
                Clients = (await _clients.GetAllClientsWithNoIncludeAsync())
                    .Select(c => new PartyOption(c.Id, c.FullName)).OrderBy(c => c.Name).ToList();
                EditClient = Clients.FirstOrDefault(c => c.Id == _context.Invoice?.ClientId);
            }
            LineAccounts = (await _accounts.GetChartAsync())
                .Select(a => new AccountOption(a.Id, a.Code, a.Name)).OrderBy(a => a.Code).ToList();
            this.RaisePropertyChanged(nameof(HasLineAccounts));
            var lines = _context.Invoice?.Lines ?? [];
            for (var i = 0; i < lines.Count && i < Lines.Count; i++)
                Lines[i].Account = LineAccounts.FirstOrDefault(a => a.Id == lines[i].AccountId);
        }
        catch (Exception ex)
        {
            EditorError = ex.Message;
        }
    }

    private void UpdateTotals()
    {
        var excl = Lines.Sum(l => l.AmountExclTax);
        var tax = Lines.Sum(l => l.TaxAmount);
        DraftExclTaxText = Money.Exact(excl);
        DraftTaxText = Money.Exact(tax);
        DraftTotalText = Money.Exact(excl + tax);
    }

    /// <summary>
    /// Checks the party and the lines, saves the draft and closes the panel with it; a refusal of
    /// the service stays on the panel as the editor error.
    /// </summary>
    public async Task SaveAsync()
    {
        if (IsSale && EditClient is null || IsPurchase && EditSupplier is null)
        {
            EditorError = LanguageLocalizer.Instance[IsSale ? "ClientRequired" : "SupplierRequired"];
            return;
        }
        var lines = Lines.Where(l => !string.IsNullOrWhiteSpace(l.Description) || (l.UnitPrice ?? 0) != 0).ToList();
        if (lines.Count == 0)
        {
            EditorError = LanguageLocalizer.Instance["InvoiceLinesRequired"];
            return;
        }
        try
        {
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
                PurchaseOrderId = _context.Invoice?.PurchaseOrderId ?? _context.PurchaseOrderId,
                OffMarket = EditOffMarket,
                OffMarketReason = EditOffMarket ? EditOffMarketReason : null,
                Lines = lines.Select(l => l.ToDto()).ToList()
            });
            EditorError = string.Empty;
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            EditorError = ex.Message;
        }
    }
}
