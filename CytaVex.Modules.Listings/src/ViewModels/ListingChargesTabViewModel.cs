/*
 * Loads, for the selected Year, the listing's charges and one settlement row for each lease that
 * overlaps that year. Each row shows the stored settlement for exactly that calendar year, or a
 * preview from the service if none is stored. Loading starts through BeginLoading and OnLoadAsync,
 * and reruns whenever Year changes after construction. The settle, collect, credit and refund
 * commands all go through RunAsync, which calls the service and then reloads. Failures are logged
 * and shown through ErrorMessage, and a version counter throws away the results of any load that a
 * newer one has overtaken.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Rentals;
using CytaVex.Listings.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
/// Charges et régularisations d'un bien : saisie des charges, aperçu et règlement,
/// encaissement, remboursement ou mise en compte sur le prochain loyer.
/// </summary>
public class ListingChargesTabViewModel : LazyLoadedViewModelBase
{
    private readonly IRentalChargeAppService _charges;
    private readonly IChargeNoticeDocumentService _notices;
    private readonly ILeaseAppService _leases;
    private readonly ListingDto _listing;
    /// <summary>
    /// Each LoadAsync increments this and keeps its own copy; if the numbers differ after an await,
    /// a later load has started, so the older load drops its results rather than overwrite newer
    /// data.
    /// </summary>
    private int _loadVersion;

    public ListingChargesTabViewModel(
        IRentalChargeAppService charges, IChargeNoticeDocumentService notices, ILeaseAppService leases, ListingDto listing)
    {
        _charges = charges;
        _notices = notices;
        _leases = leases;
        _listing = listing;
        // Starts on the previous calendar year: if today falls in year N, the tab opens on N-1.
        Year = DateTime.Today.Year - 1;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        AddChargeCommand = ReactiveCommand.CreateFromTask(AddChargeAsync);
        SettleCommand = ReactiveCommand.CreateFromTask<ChargeSettlementRow>(SettleAsync);
        NoticeCommand = ReactiveCommand.CreateFromTask<ChargeSettlementRow>(NoticeAsync);
        CollectCommand = ReactiveCommand.CreateFromTask<ChargeSettlementRow>(CollectAsync);
        CreditCommand = ReactiveCommand.CreateFromTask<ChargeSettlementRow>(CreditAsync);
        RefundCommand = ReactiveCommand.CreateFromTask<ChargeSettlementRow>(RefundAsync);

        // Skip(1) drops the value WhenAnyValue emits at once for the initial Year, so only later
        // changes reload here; the task is discarded because LoadAsync catches its own exceptions.
        this.WhenAnyValue(x => x.Year).Skip(1).Subscribe(year => _ = LoadAsync());

        BeginLoading();
    }

    [Reactive] public int Year { get; set; }

    /// <summary>
    /// Settlements are matched on these exact bounds, so a stored settlement covering any other
    /// period is not found and a preview is shown instead.
    /// </summary>
    private DateTime From => new(Year, 1, 1);
    private DateTime To => new(Year, 12, 31);

    [Reactive] public ObservableCollection<RentalChargeRow> Charges { get; set; } = new();
    [Reactive] public ObservableCollection<ChargeSettlementRow> Settlements { get; set; } = new();

    public bool HasCharges => Charges.Count > 0;
    public bool HasSettlements => Settlements.Count > 0;

    /// <summary>
    /// Like the other computed properties, this reaches the view only when Raise is called after
    /// Charges is replaced.
    /// </summary>
    public string TotalText => Money.Exact(Charges.Sum(row => row.Dto.Amount));

    [Reactive] public string ErrorMessage { get; set; } = string.Empty;

    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddChargeCommand { get; }
    public ReactiveCommand<ChargeSettlementRow, Unit> SettleCommand { get; }
    public ReactiveCommand<ChargeSettlementRow, Unit> NoticeCommand { get; }
    public ReactiveCommand<ChargeSettlementRow, Unit> CollectCommand { get; }
    public ReactiveCommand<ChargeSettlementRow, Unit> CreditCommand { get; }
    public ReactiveCommand<ChargeSettlementRow, Unit> RefundCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        ClearLoadError();
        // The period is captured before any await, so a Year change during the load cannot mix two
        // years in one result.
        var version = ++_loadVersion;
        var from = From;
        var to = To;
        try
        {
            ErrorMessage = string.Empty;
            var charges = await _charges.GetChargesAsync(_listing.Id, from, to);
            // Charges is assigned only if no newer load started during the fetch.
            if (version != _loadVersion)
                return;
            Charges = new ObservableCollection<RentalChargeRow>(charges.Select(charge => new RentalChargeRow(charge)));

            // Only the leases running during the year have a settlement for it.
            var leases = (await _leases.GetAllAsync(listingId: _listing.Id))
                .Where(lease => lease.StartDate.Date <= to && lease.EndDate.Date >= from);
            var rows = new List<ChargeSettlementRow>();
            foreach (var lease in leases)
            {
                // Leases are handled one at a time, and each one makes a settlements call plus,
                // when no matching settlement is stored, a preview call.
                var existing = (await _charges.GetSettlementsAsync(lease.Id))
                    .FirstOrDefault(s => s.PeriodStart == from && s.PeriodEnd == to);
                rows.Add(new ChargeSettlementRow(existing ?? await _charges.PreviewAsync(lease.Id, from, to)));
            }
            if (version != _loadVersion)
                return;
            Settlements = new ObservableCollection<ChargeSettlementRow>(rows);
            // The collections were replaced wholesale, so the derived properties must be raised by
            // hand.
            Raise();
            Loaded();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des charges du bien {ListingId}", _listing.Id);
            // A superseded load still logs its failure but does not overwrite the newer load's
            // state.
            if (version != _loadVersion)
                return;
            // The exception message is used as a localization key for the text shown to the user.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
            Loaded();
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private void Raise()
    {
        this.RaisePropertyChanged(nameof(HasCharges));
        this.RaisePropertyChanged(nameof(HasSettlements));
        this.RaisePropertyChanged(nameof(TotalText));
        this.RaisePropertyChanged(nameof(HasError));
    }

    private async Task AddChargeAsync()
    {
        // The editor receives the listing and the currently selected Year.
        var vm = (AddEditRentalChargeViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditRentalChargeViewModel), new RentalChargeEditorContext(_listing, Year));
        var saved = await SlidingContentService.Instance.OpenSlidingContentAsync(vm);
        // A null result means the panel closed without saving, so no reload is needed.
        if (saved is null)
            return;
        await LoadAsync();
    }

    /// <summary>
    /// Does nothing for a null row or one that cannot be settled; otherwise it settles the lease
    /// over the current From–To period.
    /// </summary>
    private Task SettleAsync(ChargeSettlementRow? row)
        => row is { CanSettle: true } ? RunAsync(() => _charges.SettleAsync(row.Dto.LeaseId, From, To)) : Task.CompletedTask;

    private async Task NoticeAsync(ChargeSettlementRow? row)
    {
        if (row == null || !row.IsSettled)
            return;
        // Only opens the notice, so no reload follows, and a failure only updates ErrorMessage.
        try { await _notices.OpenAsync(row.Dto.Id); }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture de l'avis de charges {SettlementId}", row.Dto.Id);
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
        }
    }

    private Task CollectAsync(ChargeSettlementRow? row)
        => row is { CanCollect: true } ? RunAsync(() => _charges.CollectAsync(row.Dto.Id)) : Task.CompletedTask;

    private Task CreditAsync(ChargeSettlementRow? row)
        => row is { CanCredit: true } ? RunAsync(() => _charges.CreditOnNextRentAsync(row.Dto.Id)) : Task.CompletedTask;

    private Task RefundAsync(ChargeSettlementRow? row)
        => row is { CanCredit: true } ? RunAsync(() => _charges.RefundAsync(row.Dto.Id)) : Task.CompletedTask;

    /// <summary>
    /// The returned settlement is ignored: the whole tab is reloaded so every row reflects the
    /// change. If the action throws, the reload is skipped and the error is shown instead.
    /// </summary>
    private async Task RunAsync(Func<Task<Rentals.ChargeSettlementDto>> action)
    {
        try
        {
            ErrorMessage = string.Empty;
            await action();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Régularisation de charges sur le bien {ListingId}", _listing.Id);
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
        }
    }
}
