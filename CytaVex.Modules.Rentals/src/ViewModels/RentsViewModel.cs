using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Modularity;
using CytaVex.Lists;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>
/// La tournée d'un mois : chaque contrat actif a-t-il payé son loyer ?
///
/// « Êtes-vous à jour ? » est la question du métier (principe 17), mais elle se
/// pose par mois — pas par contrat. Cet écran répond en une vue : qui a payé,
/// qui a été partiellement réglé, qui reste à encaisser, et depuis quand.
/// </summary>
public class RentsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ILeaseAppService _leases;
    private readonly IMonthReceiptBatchService _receiptBatch;
    private readonly IEntityUi _entityUi;
    private List<MonthRentRow> _all = [];
    private const string ClientEntityType = "client";
    private const string ListingEntityType = "listing";

    public RentsViewModel(
        ILeaseAppService leases,
        IMonthReceiptBatchService receiptBatch,
        IEntityUi entityUi,
        IScreen? screen = null)
    {
        _leases = leases;
        _receiptBatch = receiptBatch;
        _entityUi = entityUi;
        HostScreen = screen;

        // The month is always stored on its first day; ShiftAsync then moves it with AddMonths
        // without hitting the end-of-month clamping.
        Month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        Statuses =
        [
            null,
            RentStatus.Paid,
            RentStatus.Partial,
            RentStatus.Unpaid,
        ];

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        OpenTenantCommand = ReactiveCommand.CreateFromTask<MonthRentRow>(row => OpenAsync(ClientEntityType, row?.Dto.TenantId));
        OpenPropertyCommand = ReactiveCommand.CreateFromTask<MonthRentRow>(row => OpenAsync(ListingEntityType, row?.Dto.ListingId));
        ResetFiltersCommand = ReactiveCommand.Create(ResetFilters);
        PreviousMonthCommand = ReactiveCommand.CreateFromTask(() => ShiftAsync(-1));
        NextMonthCommand = ReactiveCommand.CreateFromTask(() => ShiftAsync(1));
        BeginSettleCommand = ReactiveCommand.Create<MonthRentRow>(row =>
        {
            // Rows that cannot be settled never open the modal, so ConfirmSettle only ever sees a
            // row that passed CanSettle.
            if (row is null || !row.CanSettle)
            {
                return;
            }

            SettlingRent = row;
            // The amount is prefilled with the row's remaining balance, so a full settlement needs
            // no typing. For example, a rent of 800 with 300 already paid opens at 500.
            SettleAmount = row.Dto.Remaining;
            // The payment method is reset to the enum's default value each time the modal opens,
            // so the choice from an earlier row does not carry over.
            SettleMethod = default;
        });
        DismissSettleCommand = ReactiveCommand.Create(() => { SettlingRent = null; });
        ConfirmSettleCommand = ReactiveCommand.CreateFromTask(ConfirmSettleAsync);
        ReceiptCommand = ReactiveCommand.CreateFromTask<MonthRentRow>(ReceiptAsync);
        MonthReceiptsCommand = ReactiveCommand.CreateFromTask(() => BatchAsync(false));
        MonthReceiptsEmailCommand = ReactiveCommand.CreateFromTask(() => BatchAsync(true));

        // Les filtres re-tranchent les lignes déjà reçues — pas d'allers-retours.
        this.WhenAnyValue(x => x.StatusFilter, x => x.LateOnly, x => x.ProratedOnly, x => x.TenantFilter)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // Any change to a filter goes back to page 1 before the rows are sliced, so the
                // view never lands on a page that is empty after filtering.
                CurrentPage = 1;
                this.RaisePropertyChanged(nameof(ActiveFilterCount));
                Slice();
            });

        this.WhenAnyValue(x => x.SettlingRent)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(IsSettling));
                this.RaisePropertyChanged(nameof(SettleCaption));
            });

        Columns = DeclareColumns();
        // The initial load is started from the constructor; OnLoadAsync forwards to LoadAsync.
        BeginLoading();
    }

    /// <summary>
    /// Déclare les colonnes : une ligne par contrat du mois.
    /// « Lease » reprend le pilier « locataire · logement · mois » en clair.
    /// </summary>
    private static ListColumnSet DeclareColumns() =>
        new("Rents", "DueDate", false,
            new ColumnOption("Tenant", "Tenant", true, true, true),
            new ColumnOption("Lease", "Lease", true, false, true),
            new ColumnOption("Property", "Property", true, false, true),
            new ColumnOption("DueDate", "DueDate", true, false, true),
            new ColumnOption("Amount", "Amount", true, false, true),
            new ColumnOption("Detail", "Detail", true, false, false),
            new ColumnOption("Status", "Status", true, false, true));

    /// <summary>Charge la tournée du mois depuis le serveur.</summary>
    protected override Task OnLoadAsync() => LoadAsync();

    public IScreen? HostScreen { get; }
    /// <summary>
    /// A new random five-character segment is produced on every read, so no two navigations share a
    /// URL segment.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    /// <summary>Le mois affiché, au premier jour.</summary>
    [Reactive] public DateTime Month { get; set; }

    /// <summary>Titre du pilier mensuel : « Novembre 2026 ».</summary>
    public string MonthText => Month.ToString("MMMM yyyy", LanguageLocalizer.Instance.Culture);

    /// <summary>Choix du filtre de statut, sans contrainte en tête.</summary>
    public IEnumerable<RentStatus?> Statuses { get; }

    /// <summary>Le statut retenu ; <c>null</c> affiche tout.</summary>
    [Reactive] public RentStatus? StatusFilter { get; set; }

    /// <summary>Ne garde que les lignes en retard.</summary>
    [Reactive] public bool LateOnly { get; set; }

    /// <summary>Ne garde que le premier mois proratisé des baux.</summary>
    [Reactive] public bool ProratedOnly { get; set; }

    /// <summary>Le locataire retenu ; <c>null</c> affiche tout le monde.</summary>
    [Reactive] public TenantOption? TenantFilter { get; set; }

    /// <summary>Les locataires listés dans la tournée, pour le filtre.</summary>
    [Reactive] public List<TenantOption> Tenants { get; set; } = [];

    /// <summary>Les lignes visibles — la tournée filtrée.</summary>
    [Reactive] public ObservableCollection<MonthRentRow> Rents { get; set; } = [];

    /// <summary>
    /// Le bilan en une ligne : nombre de loyers, encaissé, reste à recouvrer.
    /// </summary>
    [Reactive] public string SummaryText { get; set; } = string.Empty;

    /// <summary>Message d'erreur, vide en fonctionnement normal.</summary>
    [Reactive] public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>Affiche la bannière d'erreur.</summary>
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>Bilan de la dernière tournée de quittances du mois.</summary>
    [Reactive] public string BatchMessage { get; set; } = string.Empty;

    /// <summary>Affiche le bilan de la tournée.</summary>
    public bool HasBatchMessage => !string.IsNullOrEmpty(BatchMessage);

    /// <summary>
    /// Quittance tous les loyers <strong>encaissés</strong> du mois — un par
    /// locataire. <paramref name="sendEmails"/> vient du bouton cliqué.
    /// </summary>
    private async Task BatchAsync(bool sendEmails)
    {
        try
        {
            ErrorMessage = string.Empty;
            var result = await _receiptBatch.GenerateAsync(Month.Year, Month.Month, sendEmails);
            var pattern = LanguageLocalizer.Instance[
                sendEmails ? "ReceiptBatchEmailedFormat" : "ReceiptBatchFormat"];
            BatchMessage = string.Format(
                pattern,
                result.Archived, result.AlreadyArchived, result.NotPaid, result.Emailed, result.EmailMisses);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Quittances du mois {Month}", Month);
            // The exception message is used as a localization key for the text shown to the user.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
        }

        // These notices are raised after both the success and the failure paths, because the Has*
        // properties are computed and do not raise changes on their own.
        this.RaisePropertyChanged(nameof(HasBatchMessage));
        this.RaisePropertyChanged(nameof(HasError));
    }

    /// <summary>Au moins un loyer est affiché.</summary>
    public bool HasRents => Rents.Count > 0;

    /// <summary>Le loyer en cours d'encaissement ; <c>null</c> la modale est fermée.</summary>
    [Reactive] public MonthRentRow? SettlingRent { get; set; }

    /// <summary>Montant saisi pour l'encaissement du loyer en cours.</summary>
    [Reactive] public decimal SettleAmount { get; set; }

    /// <summary>Les moyens de paiement, dans l'ordre de l'énumération.</summary>
    public IEnumerable<CashierType> PaymentMethods { get; } = Enum.GetValues<CashierType>();

    /// <summary>Le moyen de paiement retenu pour l'encaissement.</summary>
    [Reactive] public CashierType SettleMethod { get; set; }

    /// <summary>Affiche la modale d'encaissement.</summary>
    public bool IsSettling => SettlingRent is not null;

    /// <summary>Le rappel d'identité du loyer saisi : locataire et reste.</summary>
    public string SettleCaption =>
        SettlingRent is null ? string.Empty : $"{SettlingRent.TenantName} — {SettlingRent.RemainingText}";

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    /// <summary>Ouvre la fiche du locataire de la ligne.</summary>
    public ReactiveCommand<MonthRentRow, Unit> OpenTenantCommand { get; }

    /// <summary>Ouvre la fiche de la propriété de la ligne.</summary>
    public ReactiveCommand<MonthRentRow, Unit> OpenPropertyCommand { get; }

    /// <summary>Repart d'une liste de tous les loyers du mois.</summary>
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }

    /// <summary>Mois précédent.</summary>
    public ReactiveCommand<Unit, Unit> PreviousMonthCommand { get; }

    /// <summary>Mois suivant.</summary>
    public ReactiveCommand<Unit, Unit> NextMonthCommand { get; }

    /// <summary>Prépare l'encaissement de la ligne, montant pré-rempli au restant.</summary>
    public ReactiveCommand<MonthRentRow, Unit> BeginSettleCommand { get; }

    /// <summary>Ferme la modale sans rien faire.</summary>
    public ReactiveCommand<Unit, Unit> DismissSettleCommand { get; }

    /// <summary>Enregistre l'encaissement saisi.</summary>
    public ReactiveCommand<Unit, Unit> ConfirmSettleCommand { get; }

    /// <summary>Ouvre le PDF de la quittance du loyer réglé (principe 16).</summary>
    public ReactiveCommand<MonthRentRow, Unit> ReceiptCommand { get; }

    /// <summary>
    /// Génère les quittances du mois affiché — un PDF par loyer
    /// <strong>encaissé</strong>, un par locataire.
    /// </summary>
    public ReactiveCommand<Unit, Unit> MonthReceiptsCommand { get; }

    /// <summary>
    /// Comme <see cref="MonthReceiptsCommand"/>, la quittance part aussi en
    /// e-mail à chaque locataire qui a une adresse — sa pièce jointe, aucun
    /// envoi s'il n'en a pas.
    /// </summary>
    public ReactiveCommand<Unit, Unit> MonthReceiptsEmailCommand { get; }

    /// <summary>Pas de page serveur : le mois entier est trié et paginé ici.</summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private async Task ShiftAsync(int months)
    {
        // MonthText is computed, so its change is raised by hand after Month moves.
        Month = Month.AddMonths(months);
        this.RaisePropertyChanged(nameof(MonthText));
        // Changing month goes back to page 1 before the new month's rows are loaded.
        CurrentPage = 1;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            ErrorMessage = string.Empty;
            var rents = await _leases.GetMonthRentsAsync(Month.Year, Month.Month);
            // All of the month's rows are kept here. Filters, sorting and paging then work on this
            // list locally, without calling the server again until the month changes or a refresh
            // runs.
            _all = [.. rents.Select(dto => new MonthRentRow(dto))];
            // This runs before Slice so that a tenant filter whose tenant no longer appears this
            // month is cleared first. Clearing it sets TenantFilter, which also fires the filter
            // subscription.
            RefreshTenantOptions();

            // The totals are taken from every row of the month, not from the filtered page, so the
            // summary line stays the same while filters change.
            var collected = rents.Sum(rent => rent.PaidAmount);
            var outstanding = rents.Sum(rent => rent.Remaining);
            SummaryText = string.Format(
                LanguageLocalizer.Instance["RentsSummaryFormat"],
                Plural.Format(rents.Count, "CountRentOne", "CountRentMany"),
                Money.Format(collected),
                Money.Format(outstanding));
            Slice();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement de la tournée des loyers");
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }

        // HasError is computed from ErrorMessage, so it has to be raised by hand once the message
        // has been settled.
        this.RaisePropertyChanged(nameof(HasError));
    }

    /// <summary>La tournée filtrée, dans l'ordre de la liste.</summary>
    private void Slice()
    {
        IEnumerable<MonthRentRow> rows = _all;
        if (StatusFilter is { } status)
        {
            rows = rows.Where(row => row.Dto.Status == status);
        }

        if (LateOnly)
        {
            rows = rows.Where(row => row.IsLate);
        }

        if (ProratedOnly)
        {
            rows = rows.Where(row => row.IsProrated);
        }

        if (TenantFilter is { } tenant)
        {
            rows = rows.Where(row => row.Dto.TenantId == tenant.Id);
        }

        // Tri de la colonne choisie, puis pagination dans l'ordre affiché.
        var ordered = Order.Apply(rows, CurrentSort).ToList();
        // A page past the end of the new filtered set falls back to page 1. For example, on page 3
        // with 20 rows a page, the skip count is 40; if only 12 rows now pass the filters, page 3
        // would be empty, so paging restarts.
        if (CurrentPage > 1 && PageSkipCount >= ordered.Count)
        {
            CurrentPage = 1;
        }

        // The sort is applied to the whole filtered set before one page is cut from it. Each page
        // therefore continues the order of the previous one, and PageSkipCount is read after any
        // reset to page 1 above.
        var page = ordered.Skip(PageSkipCount).Take(PageSize).ToList();
        // A new collection is assigned rather than the old one being edited, so the Rents property
        // raises its own change notice and the view rebinds.
        Rents = new ObservableCollection<MonthRentRow>(page);
        // The first argument is the filtered total and the second is only the rows on this page,
        // which can be fewer than PageSize on the last page.
        UpdatePagingTotals(ordered.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasRents));
    }

    /// <summary>
    /// Les locataires rencontrés dans la tournée, dédoublonnés et classés, à
    /// partir des lignes déjà chargées — pas d'aller-retour serveur de plus.
    /// Le filtre retenu est effacé si son locataire n'y figure plus.
    /// </summary>
    private void RefreshTenantOptions()
    {
        Tenants = _all
            .Select(row => new TenantOption(row.Dto.TenantId, row.Dto.TenantName))
            .DistinctBy(option => option.Id)
            .OrderBy(option => option.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        var chosen = TenantFilter;
        // The chosen tenant is kept only if its Id is still in the new option list. A tenant
        // missing from this month would otherwise filter every row away.
        if (chosen is not null && Tenants.All(option => option.Id != chosen.Id))
        {
            TenantFilter = null;
        }
    }

    private void ResetFilters()
    {
        StatusFilter = null;
        LateOnly = false;
        ProratedOnly = false;
        TenantFilter = null;
        CurrentPage = 1;
        // ActiveFilterCount is raised here explicitly even though the filter properties above also
        // fire the subscription. That subscription runs on the main scheduler and may come later.
        this.RaisePropertyChanged(nameof(ActiveFilterCount));
        Slice();
    }

    /// <summary>Ouvre une fiche ; sans opt-in, rien n'est ouvert.</summary>
    private async Task OpenAsync(string entityType, Guid? id)
    {
        // A missing or empty Guid means the row has nothing to open.
        if (id is not { } target || target == Guid.Empty)
        {
            return;
        }

        // Entity types that cannot be opened are skipped without any message.
        if (!_entityUi.CanOpen(entityType))
        {
            return;
        }

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef(entityType, target));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture de {EntityType} {Id}", entityType, target);
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>Encaissement du loyer saisi dans la modale.</summary>
    private async Task ConfirmSettleAsync()
    {
        // An empty modal or a zero or negative amount is ignored without any message. Amounts
        // larger than the remaining balance are not checked here.
        if (SettlingRent is null || SettleAmount <= 0)
        {
            return;
        }

        try
        {
            ErrorMessage = string.Empty;
            await _leases.SettleRentAsync(SettlingRent.Dto.Id, SettleAmount, SettleMethod);
            // The modal is closed only after the server accepts the payment. On failure
            // SettlingRent is kept, so the entered amount stays and can be retried.
            SettlingRent = null;
            // The month is reloaded after settling because the status, the amount paid and the
            // summary totals of the row all change on the server side.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Encaissement d'un loyer");
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>
    /// Ouvre le PDF de la quittance du loyer — un document par paiement
    /// (principe 16).
    /// </summary>
    private async Task ReceiptAsync(MonthRentRow? row)
    {
        // Only rows that have a receipt can open one. Other rows are ignored.
        if (row is null || !row.HasReceipt)
        {
            return;
        }

        try
        {
            // A new document service is created for each call, rather than kept in a field.
            await ApplicationServiceProvider.CreatePerCallService<IRentReceiptDocumentService>().OpenAsync(row.Dto.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Quittance de loyer {RentId}", row.Dto.Id);
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>Tri des lignes — `DueDate` est la colonne directrice (l'échéance).</summary>
    private static readonly SortKeyMap<MonthRentRow> Order = SortKeyMap<MonthRentRow>.KeyedBy("DueDate", row => row.Dto.Id)
        .Add("DueDate", row => row.Dto.DueDate)
        .Add("Tenant", row => row.Dto.TenantName)
        .Add("Lease", row => row.Dto.LeaseNumber)
        .Add("Property", row => row.Dto.PropertyLabel)
        .Add("Amount", row => row.Dto.Amount)
        .Add("Status", row => row.Dto.Status);
}
