/*
 * Drives a sliding panel for one purchase order's work situations. Each user action is a
 * ReactiveCommand bound to a private async handler, and every handler that changes data ends by
 * calling ReloadAsync, which refreshes the situation rows, the billable figures and the retention
 * text. Failures are caught in each handler: the exception message is used as a localizer key, and
 * the result is stored in SituationsError. OnLoadAsync seeds the acceptance date from the order
 * before the first reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using System.Threading.Tasks;
using Avalonia.Controls;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Domain;
using CytaVex.Modularity;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>The work situations of a purchase order. Each situation is a draft valued
/// at a cumulative percentage of the order; it can be validated, deleted while still a
/// draft, and billed. Registering the final acceptance starts the guarantee.</summary>
public class SituationsViewModel : LazyLoadedViewModelBase
{
    private readonly IWorkSituationAppService _situations;
    private readonly IInvoiceReconciliationAppService _reconciliation;
    private readonly PurchaseOrderDto _order;
    [Reactive] public ObservableCollection<WorkSituationRow> Situations { get; set; }
    [Reactive] public decimal SitPercent { get; set; }
    [Reactive] public DateTime? SitDate { get; set; }
    [Reactive] public bool SitRectificative { get; set; }
    [Reactive] public string SitReason { get; set; }
    [Reactive] public string SituationsError { get; set; }
    /// <summary>
    /// Computed from SituationsError with no notification of its own, so the handlers raise its
    /// change by hand after setting or clearing the error.
    /// </summary>
    public bool HasSituationsError => !string.IsNullOrEmpty(SituationsError);
    [Reactive] public string RetentionSummaryText { get; set; }
    [Reactive] public DateTime? AcceptanceDate { get; set; }
    /// <summary>
    /// Kept as a decimal for the editor but cast to int when acceptance is registered, so 12.9 is
    /// sent as 12.
    /// </summary>
    [Reactive] public decimal GuaranteeMonths { get; set; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveSituationCommand { get; }
    public ReactiveCommand<WorkSituationRow, Unit> ValidateSituationCommand { get; }
    public ReactiveCommand<WorkSituationRow, Unit> DeleteSituationCommand { get; }
    public ReactiveCommand<Unit, Unit> RegisterAcceptanceCommand { get; }

    public ReactiveCommand<Unit, Unit> GenerateInvoiceCommand { get; }
    public ReactiveCommand<Unit, Unit> EnterSupplierInvoiceCommand { get; }

    [Reactive] public int BillableCount { get; set; }
    [Reactive] public decimal BillableTotal { get; set; }

    /// <summary>
    /// Like BillableText, this is not reactive; ReloadAsync raises both changes after it updates
    /// BillableCount and BillableTotal.
    /// </summary>
    public bool CanGenerateInvoice => BillableCount > 0
                                      && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    public bool CanWrite => PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    /// <summary>
    /// A count of zero gives the fixed text. Otherwise the count picks the singular or plural key,
    /// and the exact money total is appended, so a count of 3 uses SitBillableMany.
    /// </summary>
    public string BillableText => BillableCount == 0
        ? LanguageLocalizer.Instance["SitNothingLeftToInvoice"]
        : Plural.Sentence(BillableCount, "SitBillableOne", "SitBillableMany") + " " + Money.Exact(BillableTotal);

    /// <summary>
    /// Closes this panel first, then opens the purchase invoice editor with the order id and the
    /// order's supplier id.
    /// </summary>
    private async Task EnterSupplierInvoiceAsync()
    {
        SituationsError = string.Empty;
        try
        {
            SlidingContentService.Instance.CloseSlidingContent(this);
            await ApplicationServiceProvider.ResolveService<IInvoiceUiHost>()
                .OpenPurchaseInvoiceEditorAsync(_order.Id, _order.SupplierId);
        }
        catch (Exception e)
        { SituationsError = LanguageLocalizer.Instance[e.Message]; this.RaisePropertyChanged(nameof(HasSituationsError)); }
    }

    private async Task GenerateInvoiceAsync()
    {
        try
        {
            SituationsError = string.Empty;
            // Returns the id of the new invoice. The reload that follows drops the billed
            // situations from the billable count.
            var id = await _reconciliation.GenerateInvoiceFromSituationsAsync(_order.Id);
            await ReloadAsync();
            var ui = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // The detail view is opened only when the entity UI reports that it can open invoices;
            // otherwise the invoice is created without being shown.
            if (ui.CanOpen("invoice")) await ui.OpenDetailAsync(new EntityRef("invoice", id));
        }
        catch (Exception e) { SituationsError = LanguageLocalizer.Instance[e.Message]; }
        // Raised on both success and failure, so a cleared error also hides the message shown
        // before.
        this.RaisePropertyChanged(nameof(HasSituationsError));
    }

    public SituationsViewModel(IWorkSituationAppService situations, IInvoiceReconciliationAppService reconciliation, PurchaseOrderDto order)
    {
        Situations = new();
        // Defaults: today's date with no time part, empty strings for the text fields, and a
        // guarantee of 12 months.
        SitDate = DateTime.Now.Date;
        SitReason = string.Empty;
        SituationsError = string.Empty;
        RetentionSummaryText = string.Empty;
        GuaranteeMonths = 12m;
        _situations = situations;
        _reconciliation = reconciliation;
        _order = order;
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent(this));
        SaveSituationCommand = ReactiveCommand.CreateFromTask(SaveSituationAsync);
        ValidateSituationCommand = ReactiveCommand.CreateFromTask<WorkSituationRow>(ValidateSituationAsync);
        DeleteSituationCommand = ReactiveCommand.CreateFromTask<WorkSituationRow>(DeleteSituationAsync);
        RegisterAcceptanceCommand = ReactiveCommand.CreateFromTask(RegisterAcceptanceAsync);
        GenerateInvoiceCommand = ReactiveCommand.CreateFromTask(GenerateInvoiceAsync);
        EnterSupplierInvoiceCommand = ReactiveCommand.CreateFromTask(EnterSupplierInvoiceAsync);
        BeginLoading();
    }

    public string OrderNumber => _order.Number ?? "—";

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        // Serves as a fallback; ReloadAsync replaces it whenever a final acceptance date is
        // already registered.
        AcceptanceDate = _order.SentAt;
        await ReloadAsync();
        Loaded(true);
    }

    /// <summary>Reloads everything the screen shows: the situations,
    /// the uninvoiced total (which gates "Generate invoice"), the retention summary
    /// and the acceptance date already registered.</summary>
    private async Task ReloadAsync()
    {
        var list = await _situations.GetForOrderAsync(_order.Id);
        // The collection is replaced, not edited in place, so the Reactive setter notifies
        // bindings of the new list.
        Situations = new ObservableCollection<WorkSituationRow>(list.Select(s => new WorkSituationRow(s)));

        var billable = await _reconciliation.GetBillableSituationsAsync(_order.Id);
        BillableCount = billable.Count;
        // The total is the sum of each billable situation's RemainingToBill; for example, 400 and
        // 250 give 650. An empty result gives 0 and 0, which disables invoice generation.
        BillableTotal = billable.Sum(situation => situation.RemainingToBill);
        this.RaisePropertyChanged(nameof(CanGenerateInvoice));
        this.RaisePropertyChanged(nameof(BillableText));

        var summary = await _situations.GetRetentionSummaryAsync(_order.Id);
        var languageLocalizer = LanguageLocalizer.Instance;
        // With a release due date, the retained total and the date (as dd/MM/yyyy) fill the
        // with-release template. Otherwise only the total fills the held template.
        RetentionSummaryText = summary.ReleaseDueDate is { } due
            ? string.Format(languageLocalizer["SitRetentionWithRelease"], Money.Exact(summary.RetainedTotal), due.ToString("dd/MM/yyyy"))
            : string.Format(languageLocalizer["SitRetentionHeld"], Money.Exact(summary.RetainedTotal));
        if (summary.FinalAcceptanceDate is { } acceptance)
            AcceptanceDate = acceptance;
    }

    private async Task SaveSituationAsync()
    {
        SituationsError = string.Empty;
        try
        {
            await _situations.SaveDraftAsync(new SaveWorkSituationDto
            {
                PurchaseOrderId = _order.Id,
                Date = SitDate ?? DateTime.Now.Date,
                CumulativePercent = SitPercent,
                IsRectificative = SitRectificative,
                Reason = string.IsNullOrWhiteSpace(SitReason) ? null : SitReason.Trim(),
            });
            // The form is reset only after the save succeeds. On an exception, control skips to
            // the catch, and the entered values stay for correction.
            SitPercent = 0m;
            SitRectificative = false;
            SitReason = string.Empty;
            await ReloadAsync();
        }
        catch (Exception ex) { SituationsError = LanguageLocalizer.Instance[ex.Message]; }
        this.RaisePropertyChanged(nameof(HasSituationsError));
    }

    /// <summary>Validates a situation; if the validation comes back suspended, the
    /// user is told so.</summary>
    private async Task ValidateSituationAsync(WorkSituationRow? row)
    {
        if (row is null) return;
        SituationsError = string.Empty;
        try
        {
            var validated = await _situations.ValidateAsync(row.Dto.Id);
            // A suspended result is not an exception. The message goes into the error field, and
            // the list still reloads to show the new status.
            if (validated.Status == WorkSituationStatus.Suspended)
                SituationsError = LanguageLocalizer.Instance["SitValidationSuspended"];
            await ReloadAsync();
        }
        catch (Exception ex) { SituationsError = LanguageLocalizer.Instance[ex.Message]; }
        this.RaisePropertyChanged(nameof(HasSituationsError));
    }

    private async Task DeleteSituationAsync(WorkSituationRow? row)
    {
        // Only draft rows can be deleted; any other row, or a null row, returns without a message.
        if (row is null || !row.IsDraft) return;
        try
        {
            // The prompt and the delete action are passed together, and the list is reloaded only
            // when AskAsync returns true.
            if (await ConfirmedDeletion.AskAsync(
                    string.Format(LanguageLocalizer.Instance["DeleteSituationConfirmFormat"], row.Title),
                    () => _situations.DeleteDraftAsync(row.Dto.Id)))
                await ReloadAsync();
        }
        catch (Exception ex) { SituationsError = LanguageLocalizer.Instance[ex.Message]; this.RaisePropertyChanged(nameof(HasSituationsError)); }
    }

    /// <summary>Registers the final acceptance of the works on the chosen date,
    /// with the guarantee period in months (twelve by default).</summary>
    private async Task RegisterAcceptanceAsync()
    {
        SituationsError = string.Empty;
        try
        {
            // Without a date, the thrown AppException carries an already localized message, which
            // the catch below places in SituationsError.
            if (AcceptanceDate is not { } when)
                throw new AppException(LanguageLocalizer.Instance["SitAcceptanceNeedsDate"]);
            await _situations.RegisterFinalAcceptanceAsync(_order.Id, when, (int)GuaranteeMonths);
            await ReloadAsync();
        }
        catch (Exception ex) { SituationsError = LanguageLocalizer.Instance[ex.Message]; }
        this.RaisePropertyChanged(nameof(HasSituationsError));
    }
}
