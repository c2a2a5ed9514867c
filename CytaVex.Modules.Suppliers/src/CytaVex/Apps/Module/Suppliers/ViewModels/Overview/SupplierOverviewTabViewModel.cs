/*
 * Loads one supplier by its id, turns its status, rating, payment terms, follow-up date and
 * contract notes into display strings with brush keys, loads its internal evaluations, and then
 * fetches its clients' profile pictures in the background. OnLoadAsync runs these steps in order:
 * the supplier is fetched first because the client list and every terms string read from it.
 * Profile pictures are decoded on worker threads, and each bitmap is handed to the UI thread
 * through the dispatcher. Two row wrappers, for purchase orders and for outstanding dues, turn
 * their DTOs into localized labels, money text and chip brush keys.
 */
using Avalonia.Media.Imaging;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Suppliers;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Files;
using CytaVex.Apps.Module.Suppliers.Models;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Clients;
using Avalonia.Threading;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Purchases;

namespace CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

public class SupplierOverviewTabViewModel : LazyLoadedViewModelBase
{
    readonly ISupplierAppService _supplierAppService;
    readonly IFilesService _filesService;
    readonly ISupplierEvaluationService _evaluations;
    readonly Guid _supplierId;

    // ── Commercial terms (read-only here) ──
    [Reactive] public string StatusLabel { get; set; } = string.Empty;
    [Reactive] public string StatusBgKey { get; set; } = "GrayBackgroundBrush";
    [Reactive] public string StatusFgKey { get; set; } = "GrayBrush";
    [Reactive] public string RatingText { get; set; } = "—";
    [Reactive] public string PaymentTermsText { get; set; } = "—";
    [Reactive] public string NextFollowUpText { get; set; } = "—";
    [Reactive] public string ContractNotesText { get; set; } = "—";

    // Internal reviews.
    [Reactive] public ObservableCollection<SupplierEvaluationRow> Evaluations { get; set; } = [];
    /// <summary>
    /// This is computed rather than reactive, so replacing Evaluations does not notify it;
    /// LoadEvaluationsAsync raises its change by hand.
    /// </summary>
    public bool HasEvaluations => Evaluations.Count > 0;
    [Reactive] public string RatingSourceText { get; set; } = string.Empty;

    public SupplierOverviewTabViewModel(
        ISupplierAppService supplierAppService,
        IFilesService filesService,
        ISupplierEvaluationService evaluations,
        Guid supplierId)
    {
        _supplierAppService = supplierAppService;
        _filesService = filesService;
        _evaluations = evaluations;
        _supplierId = supplierId;
        // The list is created here so that it is not null before the load has filled it.
        ClientList = new ObservableCollection<ClientModel>();
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        Supplier = await _supplierAppService.GetByIdAsync(_supplierId);
        // A supplier with null Clients gets an empty list. Each client is wrapped in a
        // ClientModel, and its picture is filled in later by LazyLoadClientInfos.
        ClientList = new ObservableCollection<ClientModel>((Supplier.Clients ?? []).Select(c => new ClientModel
        {
            Dto = ObjectMapper.Map<GetClientDto>(c)
        }).ToList());
        BuildCommercialTerms();
        await LoadEvaluationsAsync();
        // Called without await, so OnLoadAsync completes while the pictures are still loading.
        LazyLoadClientInfos();
    }

    void BuildCommercialTerms()
    {
        var loc = LanguageLocalizer.Instance;

        // The enum name is appended to the resource key, e.g. Approved looks up
        // "SupplierStatusApproved".
        StatusLabel = loc["SupplierStatus" + Supplier.Status];
        // Any status not listed, including values added later, falls to the red accent.
        var accent = Supplier.Status switch
        {
            SupplierStatus.Prospect   => "GrayBrush",
            SupplierStatus.Audit      => "GoldBrush",
            SupplierStatus.Approved   => "GreenBrush",
            SupplierStatus.Restricted => "BlueBrush",
            SupplierStatus.Contracted => "GoldBrush",
            _                         => "RedBrush"
        };
        StatusBgKey = ChipPalette.Soft(accent);
        StatusFgKey = ChipPalette.Strong(accent);

        // The rating is clamped to 0..5 before the stars are built: 3 gives three filled and two
        // empty stars, 7 gives five filled, and -1 gives five empty.
        RatingText = Supplier.Rating is { } r
            ? new string('★', Math.Clamp(r, 0, 5)) + new string('☆', 5 - Math.Clamp(r, 0, 5))
            : "—";

        PaymentTermsText = Supplier.PaymentTermsDays is { } d
            ? string.Format(loc["PaymentTermsDaysValue"], d)
            : "—";
        // A missing date shows a dash; otherwise it is formatted day, short month, year in the
        // localizer's culture.
        NextFollowUpText = Supplier.NextFollowUpDate?
            .ToString("dd MMM yyyy", loc.Culture) ?? "—";
        ContractNotesText = string.IsNullOrWhiteSpace(Supplier.ContractNotes)
            ? "—" : Supplier.ContractNotes!;
    }

    async Task LoadEvaluationsAsync()
    {
        var loc = LanguageLocalizer.Instance;
        // A failed fetch leaves an empty list and no source text, so the rest of the load still
        // completes.
        try
        {
            var evals = await _evaluations.GetForSupplierAsync(_supplierId);
            Evaluations = new ObservableCollection<SupplierEvaluationRow>(
                evals.Select(e => new SupplierEvaluationRow(e)));
            // No evaluations gives the "not earned yet" text; otherwise the count picks the
            // singular or plural sentence.
            RatingSourceText = evals.Count == 0
                ? loc["SupplierRatingNotEarnedYet"]
                : Plural.Sentence(evals.Count, "SupplierRatingFromOne", "SupplierRatingFromMany");
        }
        catch (Exception)
        {
            Evaluations = new ObservableCollection<SupplierEvaluationRow>();
            RatingSourceText = string.Empty;
        }
        // Runs on both the success and the failure path, since either one replaces the collection.
        this.RaisePropertyChanged(nameof(HasEvaluations));
    }

    [Reactive] public Supplier Supplier { get; set; }
    [Reactive] public ObservableCollection<ClientModel> ClientList { get; set; }
    public ReactiveCommand<ClientModel, Unit> OpenClientCommand
    {
        get
        {
            return ReactiveCommand.CreateFromTask<ClientModel>(async client =>
            {
                var nav = ApplicationServiceProvider.ResolveService<IEntityUi>();
                // Does nothing for a row without a DTO or when the navigation service reports it
                // cannot open clients.
                if (client?.Dto is null || !nav.CanOpen("client"))
                    return;
                await nav.OpenDetailAsync(new EntityRef("client", client.Dto.Id), null);
            });
        }
    }

    async Task LazyLoadClientInfos()
    {
        if (ClientList.Count == 0) return;

        var clientsToLoad = ClientList
            .Where(c => c.Dto?.ProfilePictureId != null)
            .ToList();

        // The clients are split into at most four batches: 10 clients give batchSize 3 and batches
        // of 3, 3, 3 and 1. When no client has a picture id, batchSize is 0, but the sequence is
        // empty, so the key selector never divides by it.
        var batchSize = (int)Math.Ceiling(clientsToLoad.Count / 4.0);
        var tasks = clientsToLoad
            .Select((client, index) => new { client, index })
            .GroupBy(x => x.index / batchSize)
            .Take(4)
            .Select(g => g.Select(x => x.client).ToList())
            .Select(batch => Task.Run(async () =>
            {
                await Task.WhenAll(batch.Select(async client =>
                {
                    await Task.Run(async () =>
                    {
                        // Checked again inside the task, because the earlier filter ran before the
                        // work was scheduled.
                        if (client.Dto?.ProfilePictureId == null)
                            return;

                        try
                        {
                            var file = await _filesService.GetFile(client.Dto.ProfilePictureId.Value);
                            // The bitmap is decoded here on the worker thread, and only the
                            // assignment is posted to the UI thread, where bound properties are
                            // changed.
                            var bitmap = new Bitmap(StreamBytesConvert.ToStream(file.Content));

                            Dispatcher.UIThread.Post(() =>
                            {
                                client.ProfilePicture = bitmap;
                                client.IsProfilePictureLoaded = true;
                            });
                        }
                        catch (Exception)
                        {
                        }
                    });
                }));
            })).ToList();

        await Task.WhenAll(tasks);
    }
}

/// <summary>One row of the supplier's purchase-order register.</summary>
public sealed partial class SupplierOrderRow
{
    public SupplierOrderRow(PurchaseOrderDto dto) => Dto = dto;

    public PurchaseOrderDto Dto { get; }
    /// <summary>
    /// An empty or null number shows a dash.
    /// </summary>
    public string Number => string.IsNullOrEmpty(Dto.Number) ? "—" : Dto.Number;
    public string Subject => Dto.Subject;
    public string ProjectName => Dto.ProjectName ?? string.Empty;
    public string TotalText => Money.Exact(Dto.TotalInclTax);
    public string InvoicedText => Money.Exact(Dto.InvoicedTotal);
    /// <summary>
    /// Remaining is the total minus the invoiced amount, e.g. 1200 − 450 = 750.
    /// </summary>
    public string RemainingText => Money.Exact(Dto.TotalInclTax - Dto.InvoicedTotal);
    public string StatusLabel => LanguageLocalizer.Instance["PoStatus" + Dto.Status];
    /// <summary>
    /// The sent date takes precedence, and the creation time is used for orders not yet sent.
    /// </summary>
    public string DateText => (Dto.SentAt ?? Dto.CreationTime)
        .ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public bool IsAmendment => Dto.AmendmentOfId is not null;
    public string AmendmentText => IsAmendment
        ? LanguageLocalizer.Instance["PoAmendmentOf"] + " " + (Dto.AmendmentOfNumber ?? "—")
        : string.Empty;
    /// <summary>
    /// Unlisted statuses fall to the red accent.
    /// </summary>
    public string AccentBrushKey => Dto.Status switch
    {
        PurchaseOrderStatus.Draft             => "GrayBrush",
        PurchaseOrderStatus.Sent              => "GoldBrush",
        PurchaseOrderStatus.Acknowledged      => "BlueBrush",
        PurchaseOrderStatus.PartiallyInvoiced => "GoldBrush",
        PurchaseOrderStatus.Invoiced          => "GreenBrush",
        _                                     => "RedBrush",
    };
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}

/// <summary>
/// One row of a supplier's outstanding dues.
/// </summary>
public sealed class SupplierDueRow
{
    public SupplierDueRow(SupplierDueRowDto dto) => Dto = dto;

    public SupplierDueRowDto Dto { get; }
    public string Label => Dto.Label;
    public string DueDateText => Dto.DueDate
        .ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string RemainingText => Money.Exact(Dto.Remaining);

    // A fully-paid row shows no Pay button (Remaining is zero).
    public bool CanPay => Dto.Aging != DueAging.Settled && Dto.Remaining > 0;

    /// <summary>
    /// This is true for any payment above zero, including a due that is fully paid.
    /// </summary>
    public bool IsPartial => Dto.PaidAmount > 0;
    public string PartialText => string.Format(
        LanguageLocalizer.Instance["DuePartialOf"],
        Money.Exact(Dto.PaidAmount), Money.Exact(Dto.Amount));

    public bool IsRetention => Dto.Kind == SupplierDueKind.Retention;
    public string KindLabel => LanguageLocalizer.Instance["DueKind" + Dto.Kind];

    /// <summary>
    /// An overdue due with DaysLate 12 shows the day-count format with 12; an overdue due with zero
    /// days falls back to the plain "DueAgingOverdue" label.
    /// </summary>
    public string AgingLabel => Dto.Aging == DueAging.Overdue && Dto.DaysLate > 0
        ? string.Format(LanguageLocalizer.Instance["DueOverdueDays"], Dto.DaysLate)
        : LanguageLocalizer.Instance["DueAging" + Dto.Aging];

    /// <summary>
    /// Anything that is not overdue, due soon or settled gets the gray accent.
    /// </summary>
    public string AccentBrushKey => Dto.Aging switch
    {
        DueAging.Overdue      => "RedBrush",
        DueAging.DueSoon      => "GoldBrush",
        DueAging.Settled         => "GreenBrush",
        _                     => "GrayBrush",
    };
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
