/*
 * Drives a sliding editor for a price request made of header fields, request lines, and one offer
 * per supplier that holds a price box for each line. Edits to a line's designation or quantity, a
 * box's unit price or VAT rate, or an offer's received flag or delay, plus any line or offer
 * removal, all lead to Recompare. Recompare builds a DTO from the current editor state and passes
 * it to PriceRequestService.Compare to refill the comparison rows and spread text. Loading fetches
 * the sorted supplier list, then applies the existing request or seeds one blank line. Save, award
 * and cancel go through the request service, and their failures surface as a localized
 * EditorError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Clients.Dtos;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>Sliding editor for a request for quotation.</summary>
public class AddEditPriceRequestViewModel : LazyLoadedViewModelBase
{
    private readonly IPriceRequestService _requests;
    private readonly ISupplierAppService _suppliers;
    /// <summary>
    /// The request being edited, or null for a new one; save and award replace it with the copy the
    /// service returns, and the title, status flags and Build's Id are all read from it.
    /// </summary>
    private PriceRequestDto? _edit;

    public AddEditPriceRequestViewModel(IPriceRequestService requests, ISupplierAppService suppliers, PriceRequestEditorContext? context = null)
    {
        _requests = requests;
        _suppliers = suppliers;
        _edit = context?.Edit;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditPriceRequestViewModel>(null));
        AddLineCommand = ReactiveCommand.Create(() => AddLine(new RequestLineEditor { Id = Guid.NewGuid() }));
        // Removing a line also drops that line's price boxes from every offer, so Build sends no
        // price for a line that is gone; ToList snapshots the matches because removing from Prices
        // while enumerating a query over it would throw.
        RemoveLineCommand = ReactiveCommand.Create<RequestLineEditor>(line =>
        {
            Lines.Remove(line);
            foreach (var offer in Offers)
            {
                foreach (var price in offer.Prices.Where(p => p.LineId == line.Id).ToList())
                    offer.Prices.Remove(price);
            }
            Recompare();
        });
        AddSupplierCommand = ReactiveCommand.Create(AddSupplier);
        RemoveSupplierCommand = ReactiveCommand.Create<OfferEditor>(offer =>
        {
            Offers.Remove(offer);
            // HasOffers is computed from the collection count and raises no change by itself, so
            // it is raised here.
            this.RaisePropertyChanged(nameof(HasOffers));
            Recompare();
        });
        AwardCommand = ReactiveCommand.CreateFromTask<ComparisonRow>(AwardAsync);
        CancelRequestCommand = ReactiveCommand.CreateFromTask(CancelRequestAsync);

        BeginLoading();
    }

    public string EditorTitle => _edit is null
        ? LanguageLocalizer.Instance["AddPriceRequest"]
        : LanguageLocalizer.Instance["PriceRequest"] + " " + _edit.Number;

    public bool IsEdit => _edit is not null;

    /// <summary>
    /// A new request or a draft is editable; any other status turns off saving and cancelling.
    /// </summary>
    public bool IsOpen => _edit is null || _edit.Status == PriceRequestStatus.Draft;

    /// <summary>
    /// Computed on each read, so Apply raises its change once _edit's status is known.
    /// </summary>
    public bool CanSave => IsOpen && PermissionConverter.CheckPermission("Permissions.Achats.PriceRequests.Create");

    public bool CanCancelRequest => IsOpen && PermissionConverter.CheckPermission("Permissions.Achats.PriceRequests.Update");

    public bool IsAwarded => _edit?.Status == PriceRequestStatus.Awarded;

    /// <summary>
    /// The order number falls back to "BC" when the awarded request has none.
    /// </summary>
    public string AwardSummary => _edit?.Status == PriceRequestStatus.Awarded
        ? string.Format(LanguageLocalizer.Instance["PriceRequestAwardSummaryFormat"], _edit.AwardedSupplierName, _edit.PurchaseOrderNumber ?? "BC", _edit.AwardReason)
        : string.Empty;

    #region Request

    [Reactive] public string Subject { get; set; } = string.Empty;
    [Reactive] public CarrierRef? Carrier { get; set; }
    [Reactive] public DateTime? DueDate { get; set; }
    [Reactive] public string Notes { get; set; } = string.Empty;
    #endregion

    public ObservableCollection<RequestLineEditor> Lines { get; } = [];

    #region Suppliers
    /// <summary>All suppliers, to feed the combo box.</summary>
    [Reactive] public List<SelectItemDto> Suppliers { get; set; } = [];

    [Reactive] public SelectItemDto? SupplierToAdd { get; set; }

    public ObservableCollection<OfferEditor> Offers { get; } = [];

    public bool HasOffers => Offers.Count > 0;
    #endregion

    #region Comparison
    /// <summary>The compared prices, cheapest first.</summary>
    public ObservableCollection<ComparisonRow> Comparison { get; } = [];

    /// <summary>
    /// True only when at least one row comes from an offer marked received; rows from unreceived
    /// offers alone do not count.
    /// </summary>
    public bool HasComparison => Comparison.Any(r => r.Dto.IsReceived);

    [Reactive] public string SpreadText { get; private set; } = string.Empty;

    [Reactive] public string AwardReason { get; set; } = string.Empty;
    #endregion

    [Reactive] public string Message { get; set; } = string.Empty;

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    [Reactive] public string EditorError { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrEmpty(EditorError);

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddLineCommand { get; }
    public ReactiveCommand<RequestLineEditor, System.Reactive.Unit> RemoveLineCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddSupplierCommand { get; }
    public ReactiveCommand<OfferEditor, System.Reactive.Unit> RemoveSupplierCommand { get; }
    public ReactiveCommand<ComparisonRow, System.Reactive.Unit> AwardCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelRequestCommand { get; }

    protected override async Task OnLoadAsync()
    {
        var suppliers = await _suppliers.GetShortSuppliersListAsync();
        // Sorted by name for the combo box.
        Suppliers = suppliers.OrderBy(s => s.Name).ToList();

        if (_edit is not null)
            Apply(_edit);
        else
            AddLine(new RequestLineEditor { Id = Guid.NewGuid() });

        // Runs once after loading, since the Skip(1) subscriptions only react to later edits.
        Recompare();
    }

    /// <summary>
    /// Copies a saved request into the editor; lines are rebuilt before offers because each offer's
    /// price boxes are generated from the current Lines.
    /// </summary>
    private void Apply(PriceRequestDto dto)
    {
        Subject = dto.Subject;
        Carrier = dto.Carrier;
        DueDate = dto.DueDate;
        Notes = dto.Notes ?? string.Empty;
        AwardReason = dto.AwardReason ?? string.Empty;

        Lines.Clear();
        foreach (var line in dto.Lines)
        {
            AddLine(new RequestLineEditor
            {
                Id = line.Id,
                Designation = line.Designation,
                Quantity = line.Quantity,
                Unit = line.Unit ?? string.Empty
            });
        }

        Offers.Clear();
        foreach (var offer in dto.Offers)
        {
            var editor = new OfferEditor
            {
                SupplierId = offer.SupplierId,
                SupplierName = offer.SupplierName,
                IsReceived = offer.IsReceived,
                DelayDays = offer.DelayDays,
                Notes = offer.Notes ?? string.Empty
            };

            // one price line per request line, even the ones the supplier skipped
            foreach (var line in Lines)
            {
                // A line the supplier did not price gets a box with unit price 0 and VAT 19; since
                // Build drops zero prices, it stays absent on the next save. Example: an offer
                // priced on 2 of 3 lines shows 3 boxes and saves 2 prices.
                var price = offer.Prices.FirstOrDefault(p => p.LineId == line.Id);
                editor.Prices.Add(Watch(new OfferPriceEditor
                {
                    LineId = line.Id,
                    Designation = line.Designation,
                    Quantity = line.Quantity,
                    UnitPrice = price?.UnitPrice ?? 0,
                    VatRate = price?.VatRate ?? 19
                }));
            }

            // WhenAnyValue emits the current values on subscribe; Skip(1) drops that first
            // emission so only real edits trigger Recompare.
            editor.WhenAnyValue(o => o.IsReceived, o => o.DelayDays).Skip(1).Subscribe(_ => Recompare());
            Offers.Add(editor);
        }

        // These properties are computed from _edit or Offers and never raise their own changes.
        this.RaisePropertyChanged(nameof(HasOffers));
        this.RaisePropertyChanged(nameof(IsOpen));
        this.RaisePropertyChanged(nameof(CanSave));
        this.RaisePropertyChanged(nameof(CanCancelRequest));
        this.RaisePropertyChanged(nameof(IsAwarded));
        this.RaisePropertyChanged(nameof(AwardSummary));
        this.RaisePropertyChanged(nameof(EditorTitle));
        this.RaisePropertyChanged(nameof(IsEdit));
    }

    /// <summary>
    /// Adds a line and gives every existing offer a box for it; the All check avoids a second box
    /// with the same LineId.
    /// </summary>
    private void AddLine(RequestLineEditor line)
    {
        Lines.Add(line);

        // a new line needs a price box on every existing offer
        foreach (var offer in Offers)
        {
            if (offer.Prices.All(p => p.LineId != line.Id))
                offer.Prices.Add(Watch(new OfferPriceEditor
                {
                    LineId = line.Id,
                    Designation = line.Designation,
                    Quantity = line.Quantity
                }));
        }

        // Copies a renamed or resized line into every matching price box, so totals use the
        // current quantity, then recompares.
        line.WhenAnyValue(l => l.Designation, l => l.Quantity).Skip(1).Subscribe(_ =>
        {
            // a line renamed or resized after being created
            foreach (var price in Offers.SelectMany(o => o.Prices).Where(p => p.LineId == line.Id))
            {
                price.Designation = line.Designation;
                price.Quantity = line.Quantity;
            }
            Recompare();
        });
    }

    /// <summary>
    /// Subscribes the box to Recompare and returns it, so a box can be watched inline as it is
    /// added.
    /// </summary>
    private OfferPriceEditor Watch(OfferPriceEditor price)
    {
        price.WhenAnyValue(p => p.UnitPrice, p => p.VatRate).Skip(1).Subscribe(_ => Recompare());
        return price;
    }

    private void AddSupplier()
    {
        if (SupplierToAdd is null)
            return;

        // Picking a supplier already listed only clears the selection, so this path never adds a
        // second offer for one supplier.
        if (Offers.Any(o => o.SupplierId == SupplierToAdd.Id))
        {
            SupplierToAdd = null;
            return;
        }

        var offer = new OfferEditor
        {
            SupplierId = SupplierToAdd.Id,
            SupplierName = SupplierToAdd.Name ?? string.Empty
        };

        // A new offer gets one box per existing line.
        foreach (var line in Lines)
            offer.Prices.Add(Watch(new OfferPriceEditor
            {
                LineId = line.Id,
                Designation = line.Designation,
                Quantity = line.Quantity
            }));

        offer.WhenAnyValue(o => o.IsReceived, o => o.DelayDays).Skip(1).Subscribe(_ => Recompare());
        Offers.Add(offer);

        SupplierToAdd = null;
        this.RaisePropertyChanged(nameof(HasOffers));
        Recompare();
    }

    /// <summary>
    /// A new request is sent with Guid.Empty as Id; the service's reply carries the real one.
    /// </summary>
    private PriceRequestDto Build() => new()
    {
        Id = _edit?.Id ?? Guid.Empty,
        Subject = Subject,
        Carrier = Carrier,
        DueDate = DueDate,
        Notes = Notes,
        Lines = Lines.Select(l => new PriceRequestLineDto
        {
            Id = l.Id,
            Designation = l.Designation,
            Quantity = l.Quantity,
            Unit = l.Unit
        }).ToList(),
        Offers = Offers.Select(o => new PriceRequestOfferDto
        {
            SupplierId = o.SupplierId,
            SupplierName = o.SupplierName,
            IsReceived = o.IsReceived,
            DelayDays = o.DelayDays,
            Notes = o.Notes,

            // only the filled boxes carry a price
            Prices = o.Prices.Where(p => p.UnitPrice > 0).Select(p => new OfferPriceDto
            {
                LineId = p.LineId,
                UnitPrice = p.UnitPrice,
                VatRate = p.VatRate
            }).ToList()
        }).ToList(),
        // awarding and rewriting a request must not lose the supplier
        AwardedSupplierId = _edit?.AwardedSupplierId
    };

    private void Recompare()
    {
        // Rebuilds the whole comparison from a fresh DTO on every call rather than patching rows.
        var comparison = PriceRequestService.Compare(Build());

        Comparison.Clear();
        foreach (var row in comparison.Rows)
            Comparison.Add(new ComparisonRow(row));

        // A spread of zero or less, such as with one priced offer or equal totals, leaves the text
        // empty.
        SpreadText = comparison.Spread > 0
            ? string.Format(LanguageLocalizer.Instance["PriceRequestSpreadFormat"], Money.Format(comparison.Spread))
            : string.Empty;

        // offer totals follow the prices as they are typed
        foreach (var offer in Offers)
            offer.RaisePropertyChanged(nameof(OfferEditor.TotalText));

        this.RaisePropertyChanged(nameof(HasComparison));
    }

    private async Task SaveAsync()
    {
        try
        {
            Clear();
            // The editor closes only after a successful save; on failure it stays open with the
            // error shown.
            _edit = await _requests.SaveAsync(Build());
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>Saves first: awarding must not award a request the database has not received.</summary>
    private async Task AwardAsync(ComparisonRow? row)
    {
        // A null row, such as a command parameter with nothing bound, does nothing.
        if (row is null)
            return;

        try
        {
            Clear();
            // For a new request this save supplies the Id that AwardAsync needs, since Build sent
            // Guid.Empty.
            _edit = await _requests.SaveAsync(Build());
            var order = await _requests.AwardAsync(_edit.Id, row.Dto.SupplierId, AwardReason);

            // reload after the order is saved, so the award is the persisted one and not a guess
            _edit = await _requests.GetAsync(_edit.Id);
            // Apply runs only when the reload returns a request; the following Recompare runs
            // either way.
            if (_edit is not null)
                Apply(_edit);
            Recompare();

            // The order number falls back to "BC" when the service returns none.
            Message = string.Format(LanguageLocalizer.Instance["PriceRequestAwardedFormat"], row.SupplierName, order.Number ?? "BC");
            this.RaisePropertyChanged(nameof(HasMessage));

            // hand over to the purchase order editor so terms and lines can be set right away
            var editor = (AddEditPurchaseOrderViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditPurchaseOrderViewModel), new PurchaseOrderEditorContext(order, null, null, false, null));
            await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditPurchaseOrderViewModel>(editor, false, false, true, true);
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    private async Task CancelRequestAsync()
    {
        // An unsaved request has nothing to cancel on the server.
        if (_edit is null)
            return;
        try
        {
            Clear();
            await _requests.CancelAsync(_edit.Id);
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            Fail(ex);
        }
    }

    /// <summary>
    /// HasError and HasMessage are computed from these strings, so both are raised by hand.
    /// </summary>
    private void Clear()
    {
        EditorError = string.Empty;
        Message = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(HasMessage));
    }

    private void Fail(Exception exception)
    {
        // The exception message is used as the localizer key, not shown as it stands.
        EditorError = LanguageLocalizer.Instance[exception.Message];
        this.RaisePropertyChanged(nameof(HasError));
    }
}
