/*
 * Backs the purchase-order detail sheet. It takes one order DTO, shows formatted fields from it,
 * and loads the order's dues, invoices, restatement and goods-receipt progress from four
 * application services. The constructor stores the services and builds the tab strip, a
 * SituationsViewModel for the same order and the commands, then calls BeginLoading. OnLoadAsync
 * builds the line rows once and then calls RefreshAsync, which re-reads the order and reloads the
 * other sections. The receive, invoice and due commands call RefreshAsync again after their dialog
 * or detail page returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Purchases.ViewModels;

public class PurchaseOrderOverviewViewModel : LazyLoadedViewModelBase, CytaVex.Modularity.IEntityPage
{
    /// <summary>
    /// The four services are used only by RefreshAsync, and each one supplies a single section of
    /// the sheet.
    /// </summary>
    private readonly CytaVex.Purchases.IPurchaseOrderAppService _orders;
    private readonly CytaVex.Purchases.ISupplierDueAppService   _dues;
    private readonly CytaVex.Purchases.IGoodsReceiptService      _receipts;
    private readonly CytaVex.Purchases.IInvoiceReconciliationAppService _reconciliation;

    public PurchaseOrderOverviewViewModel(
        CytaVex.Purchases.IPurchaseOrderAppService orders,
        CytaVex.Purchases.ISupplierDueAppService dues,
        CytaVex.Purchases.IGoodsReceiptService receipts,
        CytaVex.Purchases.IInvoiceReconciliationAppService reconciliation,
        CytaVex.Purchases.PurchaseOrderDto order)
    {
        // Five tabs under the "PurchaseOrderSheet" key; only the Overview option passes true as
        // its third argument.
        TabStrip = new TabLayoutSet("PurchaseOrderSheet", new[]
        {
            new TabOption("Overview", "Overview", true),
            new TabOption("Receipts", "Receipts", false),
            new TabOption("Situations", "Situations", false),
            new TabOption("Invoices", "Invoices", false),
            new TabOption("Schedule", "SupplierSchedule", false),
        });

        _orders   = orders;
        _dues     = dues;
        _receipts = receipts;
        _reconciliation = reconciliation;
        // Order must be set before the situations view model and commands below are built, because
        // they read it.
        Order     = order;

        // Sous-onglets : chaque volet est son propre ViewModel.
        SituationsVm = (SituationsViewModel)ApplicationServiceProvider
            .CreateInstance(typeof(SituationsViewModel), order);

        // Closes this instance's sliding panel, passing itself so the service knows which panel to
        // close.
        CloseCommand = ReactiveUI.ReactiveCommand.Create(
            () => SlidingContentService.Instance.CloseSlidingContent<PurchaseOrderOverviewViewModel>(this));

        // The command name mentions a project, but the body opens whatever carrier entity the
        // order points to, by resolving the carrier's type to an entity type.
        OpenProjectCommand = ReactiveUI.ReactiveCommand.CreateFromTask(async () =>
        {
            // Ouvre la fiche du cocontractant porté par le bon, quel qu'il soit.
            var carriers = ApplicationServiceProvider.ResolveService<CytaVex.Carriers.ICarrierRegistry>();
            // Both the carrier type and its id are needed; if either is null the command does
            // nothing.
            if (Order.CarrierType == null || Order.CarrierId is not { } carrierId) return;
            var carrierEntityType = carriers.EntityTypeOf(Order.CarrierType);
            var entities = ApplicationServiceProvider.ResolveService<CytaVex.Modularity.IEntityUi>();
            // Stops quietly when the registry has no entity type for this carrier or the UI cannot
            // open that type.
            if (carrierEntityType is null || !entities.CanOpen(carrierEntityType)) return;
            await entities.OpenDetailAsync(
                new CytaVex.Modularity.EntityRef(carrierEntityType, carrierId));
        });
        OpenSupplierCommand = ReactiveUI.ReactiveCommand.CreateFromTask(async () =>
        {
            // The service is resolved on each run rather than held in a field.
            var entities = ApplicationServiceProvider.ResolveService<CytaVex.Modularity.IEntityUi>();
            if (!entities.CanOpen("supplier")) return;
            await entities.OpenDetailAsync(
                new CytaVex.Modularity.EntityRef("supplier", Order.SupplierId));
        });

        // Réceptionner, depuis le bon lui-même.
        ReceiveCommand = ReactiveUI.ReactiveCommand.CreateFromTask(async () =>
        {
            // The receipt dialog gets a GoodsReceiptContext wrapping the current Order, so it
            // works on the order as last refreshed.
            var dialog = (GoodsReceiptViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(GoodsReceiptViewModel), new GoodsReceiptContext(Order));
            var saved = await SlidingContentService.Instance
                .OpenSlidingContentAsync<GoodsReceiptViewModel>(dialog, false, false, true, true);
            // A null result is treated as "nothing saved", so the sheet is reloaded only when the
            // dialog returns something.
            if (saved is not null) await RefreshAsync();
        });

        OpenInvoiceCommand = ReactiveUI.ReactiveCommand.CreateFromTask<OrderInvoiceRow>(async row =>
        {
            var entities = ApplicationServiceProvider.ResolveService<CytaVex.Modularity.IEntityUi>();
            // A null row or an entity type that cannot be opened ends the command before anything
            // is opened or refreshed.
            if (row is null || !entities.CanOpen("invoice")) return;
            await entities.OpenDetailAsync(
                new CytaVex.Modularity.EntityRef("invoice", row.Dto.InvoiceId));
            // La facturation peut avoir changé depuis la fiche facture.
            await RefreshAsync();
        });

        PayDueCommand = ReactiveUI.ReactiveCommand.CreateFromTask<OrderDueRow>(async row =>
        {
            var entities = ApplicationServiceProvider.ResolveService<CytaVex.Modularity.IEntityUi>();
            // Rows whose CanPay is false are ignored, so due rows that cannot be paid open
            // nothing.
            if (row is null || !row.CanPay || !entities.CanOpen("supplier-due")) return;
            await entities.OpenDetailAsync(new CytaVex.Modularity.EntityRef("supplier-due", row.Dto.Id));
            // The refresh runs after OpenDetailAsync completes, so payment changes show up in the
            // schedule and open total.
            await RefreshAsync();
        });

        BeginLoading();
    }

    /// <summary>
    /// Reactive, so replacing it raises a change for Order itself but not for the values computed
    /// from it below.
    /// </summary>
    [ReactiveUI.Fody.Helpers.Reactive] public CytaVex.Purchases.PurchaseOrderDto Order { get; set; }

    /// <summary>Le bon de commande affiché, en tant qu'entité.</summary>
    public CytaVex.Modularity.EntityRef EntityRef
        => new("purchase-order", Order?.Id ?? Guid.Empty);

    /// <summary>
    /// An empty string when no order is set, matching the Guid.Empty fallback of EntityRef.
    /// </summary>
    public string EntityDisplayName => Order?.Number ?? string.Empty;

    /// <summary>Les situations de travaux du BC.</summary>
    public SituationsViewModel SituationsVm { get; }

    public CytaVex.Apps.MVVM.ViewModels.TabLayoutSet TabStrip { get; }

    /// <summary>
    /// Missing values are shown as an em dash, not an empty cell, as with ExecutionDelay and
    /// AmendmentOfNumber.
    /// </summary>
    public string OrderNumber => !string.IsNullOrEmpty(Order.Number) ? Order.Number : "—";
    public string Subject     => Order.Subject;
    public string ProjectName => Order.ProjectName ?? string.Empty;
    public string SupplierName => Order.SupplierName ?? string.Empty;
    /// <summary>
    /// The sent date is used when present, otherwise the creation date, formatted with the
    /// localizer's culture.
    /// </summary>
    public string DateText    => (Order.SentAt ?? Order.CreationTime).ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string ExecutionDelay => !string.IsNullOrEmpty(Order.ExecutionDelay) ? Order.ExecutionDelay : "—";
    /// <summary>
    /// The second argument is passed as 0 to Percent.Format.
    /// </summary>
    public string RetentionText => Percent.Format(Order.RetentionPercent, 0);

    // Commandes complémentaires
    public string AmendmentOfNumber => Order.AmendmentOfNumber ?? "—";
    /// <summary>
    /// AmendmentNumbers is read without a null check, so the DTO is expected to carry a list,
    /// possibly empty.
    /// </summary>
    public bool HasAmendments => Order.AmendmentNumbers.Count > 0;
    public string AmendmentsText => string.Join(", ", Order.AmendmentNumbers);

    // Notes
    public bool HasNotes => !string.IsNullOrWhiteSpace(Order.Notes);
    public string Notes => Order.Notes ?? string.Empty;

    // Statut
    public string StatusLabel => LanguageLocalizer.Instance["PoStatus" + Order.Status];
    /// <summary>
    /// Any status not listed, including any value added later, falls through to RedBrush.
    /// </summary>
    public string AccentBrushKey => Order.Status switch
    {
        CytaVex.Purchases.PurchaseOrderStatus.Draft         => "GrayBrush",
        CytaVex.Purchases.PurchaseOrderStatus.AgreementPending => "GoldBrush",
        CytaVex.Purchases.PurchaseOrderStatus.InProgress    => "BlueBrush",
        CytaVex.Purchases.PurchaseOrderStatus.Delivered     => "GoldBrush",
        CytaVex.Purchases.PurchaseOrderStatus.Closed        => "GreenBrush",
        _                                                  => "RedBrush",
    };
    /// <summary>
    /// Background and foreground keys are derived from the accent key, so the chip colours follow
    /// the status switch.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    // Montants
    public string TotalExclTaxText => Money.Exact(Order.TotalExclTax);
    public string TotalVatText => Money.Exact(Order.TotalVat);
    public string TotalInclTaxText => Money.Exact(Order.TotalInclTax);
    public string InvoicedText => Money.Exact(Order.InvoicedTotal);
    /// <summary>
    /// Worked example: 1,200.00 including tax with 500.00 invoiced gives 700.00; over-invoicing
    /// gives a negative amount.
    /// </summary>
    public string RemainingText => Money.Exact(Order.TotalInclTax - Order.InvoicedTotal);
    public string RetentionAmountText => Money.Exact(Order.RetentionAmount);

    // Lignes
    [ReactiveUI.Fody.Helpers.Reactive] public ObservableCollection<OrderLineRow> Lines { get; set; } = new();

    // Échéancier
    [ReactiveUI.Fody.Helpers.Reactive] public ObservableCollection<OrderDueRow> Dues { get; set; } = new();
    /// <summary>
    /// Shown until the first refresh replaces it with the formatted open total of the schedule.
    /// </summary>
    [ReactiveUI.Fody.Helpers.Reactive] public string OpenDueText { get; set; } = "0,00";
    /// <summary>
    /// The collection is replaced, not changed in place, so RefreshAsync must raise HasDues itself;
    /// the same holds for HasInvoices and HasReceipts.
    /// </summary>
    public bool HasDues => Dues.Count > 0;

    /// <summary>La ventilation du bon de commande.</summary>
    public string PhaseName => !string.IsNullOrEmpty(Order.AllocationName) ? Order.AllocationName : "—";

    // Factures
    [ReactiveUI.Fody.Helpers.Reactive] public ObservableCollection<OrderInvoiceRow> Invoices { get; set; } = new();
    public bool HasInvoices => Invoices.Count > 0;

    // Restatement
    [ReactiveUI.Fody.Helpers.Reactive] public string RestatementDoubleText { get; set; } = string.Empty;
    [ReactiveUI.Fody.Helpers.Reactive] public string RestatementVatText { get; set; } = string.Empty;
    [ReactiveUI.Fody.Helpers.Reactive] public string RestatementReferences { get; set; } = string.Empty;
    /// <summary>Masque l'encart tout entier quand il n'y a rien à dire.</summary>
    [ReactiveUI.Fody.Helpers.Reactive] public bool HasRestatement { get; set; }

    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CloseCommand { get; }
    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenProjectCommand { get; }
    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenSupplierCommand { get; }
    public ReactiveUI.ReactiveCommand<OrderDueRow, System.Reactive.Unit> PayDueCommand { get; }
    public ReactiveUI.ReactiveCommand<OrderInvoiceRow, System.Reactive.Unit> OpenInvoiceCommand { get; }
    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ReceiveCommand { get; }

    // Réceptions
    [ReactiveUI.Fody.Helpers.Reactive] public ObservableCollection<ReceiptRow> Receipts { get; set; } = new();
    public bool HasReceipts => Receipts.Count > 0;
    [ReactiveUI.Fody.Helpers.Reactive] public string ReceiptProgressText { get; set; } = string.Empty;
    [ReactiveUI.Fody.Helpers.Reactive] public double ReceiptPercent { get; set; }
    [ReactiveUI.Fody.Helpers.Reactive] public bool CanReceive { get; set; }

    /// <summary>
    /// Lines is built only here, from the order held at load time; RefreshAsync does not rebuild
    /// it.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        Lines = new ObservableCollection<OrderLineRow>(Order.Lines.Select(l => new OrderLineRow(l)));
        await RefreshAsync();
    }

    /// <summary>
    /// The sections are loaded one after another. If a call throws, the sections already assigned
    /// keep their new values and the rest keep their old ones.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            var fresh = await _orders.GetAsync(Order.Id);
            // If the service returns null, the current Order is kept and the sections below are
            // still loaded with its Id.
            if (fresh is not null)
            {
                Order = fresh;
                // Computed properties do not notify on their own; any new property derived from
                // Order that should follow a refresh must be added to this list.
                foreach (var p in new[] { nameof(StatusLabel), nameof(AccentBgKey), nameof(AccentFgKey),
                    nameof(InvoicedText), nameof(RemainingText), nameof(TotalInclTaxText), nameof(TotalExclTaxText), nameof(TotalVatText), nameof(RetentionAmountText),
                    nameof(HasAmendments), nameof(AmendmentsText), nameof(PhaseName) })
                    this.RaisePropertyChanged(p);
            }

            // The schedule is fetched for this order's Id; the other arguments are passed as they
            // stand.
            var schedule = await _dues.GetScheduleAsync(null, true, null, Order.Id);
            Dues = new ObservableCollection<OrderDueRow>(schedule.Dues.Select(d => new OrderDueRow(d)));
            OpenDueText = Money.Exact(schedule.OpenTotal);
            this.RaisePropertyChanged(nameof(HasDues));

            var invoices = await _reconciliation.GetInvoicesForOrderAsync(Order.Id);
            Invoices = new ObservableCollection<OrderInvoiceRow>(invoices.Select(i => new OrderInvoiceRow(i)));
            this.RaisePropertyChanged(nameof(HasInvoices));

            // Restatement et réceptions — une fois que la facturation rattachée est à jour.
            var restatement = await _reconciliation.GetRestatementAsync(Order.Id);
            // A zero amount gives an empty string, so only non-zero figures are put into the
            // localized sentence.
            RestatementDoubleText = restatement.DoubleChargedTotal == 0m
                ? string.Empty
                : string.Format(LanguageLocalizer.Instance["PoRestatementDoubleFormat"],
                    Money.Exact(restatement.DoubleChargedTotal));
            RestatementVatText = restatement.VatLockedInExpense == 0m
                ? string.Empty
                : string.Format(LanguageLocalizer.Instance["PoRestatementVatFormat"],
                    Money.Exact(restatement.VatLockedInExpense));
            // References are deduplicated in their first-seen order; for example "F1", "F2", "F1"
            // becomes "F1 · F2".
            RestatementReferences = restatement.References.Count == 0
                ? string.Empty
                : string.Join(" · ", restatement.References.Distinct());
            // Visibility comes from the service's HasAnything flag, not from whether the three
            // strings above are empty.
            HasRestatement = restatement.HasAnything;

            var progress = await _receipts.GetProgressAsync(Order.Id);
            Receipts = new ObservableCollection<ReceiptRow>(progress.Receipts.Select(r => new ReceiptRow(r)));
            // The decimal percent is cast to double for binding, while the text keeps the decimal
            // formatted "0.#", so 66.67 shows as 66.7.
            ReceiptPercent = (double)progress.Percent;
            ReceiptProgressText = string.Format(
                LanguageLocalizer.Instance["ReceiptProgressFormat"],
                progress.Percent.ToString("0.#"),
                Money.Exact(progress.ReceivedValueExclTax),
                Money.Exact(progress.OrderedValueExclTax));
            // The "or" pattern binds first: receiving needs InProgress or Delivered status,
            // incomplete receipt progress and the update permission, all three.
            CanReceive = Order.Status is CytaVex.Purchases.PurchaseOrderStatus.InProgress
                or CytaVex.Purchases.PurchaseOrderStatus.Delivered
                && !progress.IsComplete
                && CytaVex.Apps.MVVM.Converters.PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");
            this.RaisePropertyChanged(nameof(HasReceipts));
        }
        catch (Exception ex)
        {
            // The order Id is logged as a structured property of the message template.
            AppLog.Error(ex, "Chargement de la fiche du BC {OrderId}", Order.Id);
            // The exception message is used as a localization key for the error shown on the
            // sheet.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
