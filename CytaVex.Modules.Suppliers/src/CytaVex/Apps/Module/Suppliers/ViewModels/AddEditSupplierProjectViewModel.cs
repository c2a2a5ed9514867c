/*
 * Links a supplier to a carrier, or edits that link, in a sliding panel. The constructor copies
 * the passed link into editable properties and then starts the lazy load. OnLoadAsync fills the
 * supplier picker, picks the linked supplier out of it and loads that supplier's purchase orders
 * on the link's carrier. A later change of supplier reloads the orders. SaveAsync checks that a
 * supplier is chosen and not already linked to the project. It then creates or updates the link,
 * depending on whether the link has an id, and closes the panel; any failure becomes a localized
 * ErrorMessage instead.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Enums;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Suppliers.ViewModels;

/// <summary>
/// Sliding panel that links a supplier to a carrier (a programme) or edits that link: supplier,
/// date, amount, reference, description, payment status and method, and the supplier's purchase
/// orders on the carrier. A link without an id is a new one.
/// </summary>
public class AddEditSupplierProjectViewModel : LazyLoadedViewModelBase
{
    private readonly ISupplierAppService _supplierAppService;
    private readonly ISupplierProjectAppService _supplierProjectAppService;
    /// <summary>
    /// This is the DTO passed in. It is only read: it supplies the id, project and carrier, plus
    /// the fields the form does not edit when saving.
    /// </summary>
    private readonly GetSupplierProjectDto _link;

    public AddEditSupplierProjectViewModel(ISupplierAppService supplierAppService,
        ISupplierProjectAppService supplierProjectAppService, GetSupplierProjectDto supplierProject, bool isSupplierChangable = true)
    {
        _supplierAppService = supplierAppService;
        _supplierProjectAppService = supplierProjectAppService;
        _link = supplierProject;
        IsSupplierChangable = isSupplierChangable;

        SelectedSupplier = supplierProject.Supplier;
        // A default date means none was stored, so the form starts on today's date.
        Date = supplierProject.Date == default ? DateTime.Today : supplierProject.Date;
        // The amount field edits PendingAmount, and SaveAsync writes it back to the same field.
        Amount = supplierProject.PendingAmount;
        Reference = supplierProject.Reference;
        Description = supplierProject.Description;
        Status = supplierProject.Status;
        PaymentType = supplierProject.PaymentType;

        // Picking a status or a payment type also closes its dropdown.
        SelectStatusCommand = ReactiveCommand.Create<PaymentStatus>(status =>
        {
            Status = status;
            IsStatusToggleOpen = false;
        });
        SelectPaymentTypeCommand = ReactiveCommand.Create<PaymentType>(type =>
        {
            PaymentType = type;
            IsPaymentTypeToggleOpen = false;
        });
        // A null row, or an entity UI that cannot open "purchase-order", makes the command do
        // nothing. IEntityUi is resolved again on each run.
        OpenOrderCommand = ReactiveCommand.CreateFromTask<SupplierOrderRow>(async row =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            if (row is null || !entityUi.CanOpen("purchase-order"))
                return;
            await entityUi.OpenDetailAsync(new EntityRef("purchase-order", row.Dto.Id));
        });
        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // Closing by type ends any open panel of this view model type, while a successful save
        // closes this instance.
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditSupplierProjectViewModel>());

        // The orders follow the supplier picked once the panel has loaded (the load reads them itself).
        this.WhenAnyValue(x => x.SelectedSupplier)
            .Where(_ => IsLoaded)
            .Subscribe(async _ => await LoadOrdersAsync());

        // This is called last so that every command and the supplier subscription exist before
        // loading begins.
        BeginLoading();
    }

    /// <summary>
    /// A link whose id is Guid.Empty is new. Any other id makes SaveAsync call UpdateAsync and run
    /// the already-linked check only when the supplier changed.
    /// </summary>
    public bool IsEdit => _link.Id != Guid.Empty;

    public bool IsSupplierChangable { get; }

    [Reactive] public ObservableCollection<GetSupplierDto> Suppliers { get; set; } = [];
    [Reactive] public GetSupplierDto? SelectedSupplier { get; set; }
    [Reactive] public DateTime? Date { get; set; }
    [Reactive] public decimal? Amount { get; set; }
    [Reactive] public string Reference { get; set; }
    [Reactive] public string Description { get; set; }
    [Reactive] public PaymentStatus Status { get; set; }
    [Reactive] public bool IsStatusToggleOpen { get; set; }
    [Reactive] public PaymentType PaymentType { get; set; }
    [Reactive] public bool IsPaymentTypeToggleOpen { get; set; }
    [Reactive] public ObservableCollection<SupplierOrderRow> Orders { get; set; } = [];

    /// <summary>The error shown under the form: no supplier picked, supplier already linked, or a refused save.</summary>
    [Reactive] public string? ErrorMessage { get; set; }

    /// <summary>
    /// Only Pending and Paid are offered in the status picker.
    /// </summary>
    public ObservableCollection<PaymentStatus> StatusTypes { get; } = [PaymentStatus.Pending, PaymentStatus.Paid];
    /// <summary>
    /// Distinct drops repeated enum values: two names sharing one number would otherwise appear
    /// twice in the picker.
    /// </summary>
    public ObservableCollection<PaymentType> PaymentTypes { get; } = new(Enum.GetValues<PaymentType>().Distinct());

    public ReactiveCommand<PaymentStatus, Unit> SelectStatusCommand { get; }
    public ReactiveCommand<PaymentType, Unit> SelectPaymentTypeCommand { get; }
    public ReactiveCommand<SupplierOrderRow, Unit> OpenOrderCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // At most 1000 suppliers are read into the picker. A linked supplier outside that page is
        // still kept, through the fallback to the link's own supplier.
        var suppliers = await _supplierAppService.GetAllAsync(new PagedSupplierResultRequestDto { MaxResultCount = 1000 });
        Suppliers = new ObservableCollection<GetSupplierDto>(suppliers.Items);
        // The link's supplier is picked out of the list, so the picker shows it.
        if (SelectedSupplier is { } linked)
            SelectedSupplier = Suppliers.FirstOrDefault(s => s.Id == linked.Id) ?? linked;
        await LoadOrdersAsync();
    }

    private async Task LoadOrdersAsync()
    {
        // Without a supplier or an effective carrier, the list is emptied rather than left showing
        // an earlier supplier's orders.
        if (SelectedSupplier is null || _link.EffectiveCarrier is not { } carrier)
        {
            Orders = [];
            return;
        }
        // The orders are read on a context of their own, so a save can run while they load.
        var page = await ApplicationServiceProvider.CreatePerCallService<IPurchaseOrderAppService>().GetPagedAsync(new PagedPurchaseOrderRequestDto
        {
            SupplierId = SelectedSupplier.Id,
            Carrier = carrier,
        });
        // The whole collection is replaced so the bound list updates at once, with each order
        // wrapped in a SupplierOrderRow.
        Orders = new ObservableCollection<SupplierOrderRow>(page.Items.Select(order => new SupplierOrderRow(order)));
    }

    private async Task SaveAsync()
    {
        // The message is cleared first, so a message from an earlier attempt disappears on a new
        // save.
        ErrorMessage = null;
        if (SelectedSupplier is null)
        {
            ErrorMessage = LanguageLocalizer.Instance["SupplierRequired"];
            return;
        }
        try
        {
            // A supplier is linked once to a project: a new link, or an edit that moves the link to
            // another supplier, is refused when that supplier is already linked.
            if ((!IsEdit || SelectedSupplier.Id != _link.SupplierId) && _link.ProjectId is { } projectId
                && await EditProjectSupplierViewModel.IsLinkedAsync(_supplierAppService, projectId, SelectedSupplier.Id))
            {
                ErrorMessage = LanguageLocalizer.Instance["SupplierIsAlreadyLinked"];
                return;
            }

            // An update sends the link's allocation, category, cashier and file back unchanged,
            // with the form's values for the rest. A create sends only the project, the carrier
            // and the form's values. In both cases a cleared date is saved as today.
            if (IsEdit)
            {
                await _supplierProjectAppService.UpdateAsync(new EditSupplierProjectDto
                {
                    Id = _link.Id,
                    SupplierId = SelectedSupplier.Id,
                    ProjectId = _link.ProjectId,
                    Carrier = _link.Carrier,
                    Allocation = _link.Allocation,
                    CategoryId = _link.CategoryId,
                    CashierId = _link.CashierId,
                    FileId = _link.FileId,
                    Date = Date ?? DateTime.Today,
                    PendingAmount = Amount,
                    Reference = Reference,
                    Description = Description,
                    Status = Status,
                    PaymentType = PaymentType,
                });
            }
            else
            {
                await _supplierProjectAppService.CreateAsync(new CreateSupplierProjectDto
                {
                    SupplierId = SelectedSupplier.Id,
                    ProjectId = _link.ProjectId,
                    Carrier = _link.Carrier,
                    Date = Date ?? DateTime.Today,
                    PendingAmount = Amount,
                    Reference = Reference,
                    Description = Description,
                    Status = Status,
                    PaymentType = PaymentType,
                });
            }
            // The panel closes only after the service call returns. On any exception it stays open
            // and shows the message.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // A refused save (e.g. an allocation of another carrier) gives its message key.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
        }
    }
}
