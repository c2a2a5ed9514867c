/*
 * Shows the treasury screen: account balances, cash and bank totals, the cheque portfolio, the
 * bank accounts and a paged list of internal transfers. ReloadAsync fetches all of these in
 * sequence from the treasury and cheque services and fills the reactive properties. Transfers are
 * fetched once into _all and then cut into pages locally by Slice. Each account or transfer action
 * calls the service and then reloads everything. Editing the cheque reminder delay saves the
 * setting after a pause in typing and then reloads, because the overdue figures depend on that
 * delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>
/// Trésorerie : soldes (réels + caisse), virements internes, prévision.
/// </summary>
public class TreasuryViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ITreasuryService _treasury;
    private readonly IChequeService _cheques;
    /// <summary>
    /// Every transfer row from the last reload; Transfers holds only the current page cut from this
    /// list, so changing page needs no service call.
    /// </summary>
    private List<TransferRow> _all = new();

    public TreasuryViewModel(ITreasuryService treasury, IChequeService cheques, IScreen? screen = null)
    {
        _treasury = treasury;
        _cheques = cheques;
        HostScreen = screen;
        // Clamped to at least 1, so a stored zero or negative delay starts as 1 day.
        ChequeReminderDays = System.Math.Max(1, AppSettingsManager.Instance.Settings.ChequePortfolioReminderDays);

        RefreshCommand = ReactiveCommand.CreateFromTask(ReloadAsync);
        AddAccountCommand = ReactiveCommand.CreateFromTask(() => EditAccountAsync(null));
        // With no row, null is passed and the editor opens empty, the same as AddAccountCommand.
        EditAccountCommand = ReactiveCommand.CreateFromTask<BankAccountRow>(row => EditAccountAsync(row?.Dto));
        DeactivateCommand = ReactiveCommand.CreateFromTask<BankAccountRow>(DeactivateAsync);
        ReactivateCommand = ReactiveCommand.CreateFromTask<BankAccountRow>(ReactivateAsync);
        DeleteAccountCommand = ReactiveCommand.CreateFromTask<BankAccountRow>(DeleteAccountAsync);
        NewTransferCommand = ReactiveCommand.CreateFromTask(NewTransferAsync);
        CancelTransferCommand = ReactiveCommand.CreateFromTask<TransferRow>(CancelTransferAsync);
        OpenForecastCommand = ReactiveCommand.CreateFromTask(() => NavigateAsync(typeof(CashFlowForecastViewModel)));
        OpenReconciliationCommand = ReactiveCommand.CreateFromTask(OpenReconciliationAsync);

        // Skip(1) drops the value WhenAnyValue emits on subscription, so the constructor's own
        // assignment is not saved back. Throttle waits for 400 ms of quiet, so typing 1 then 4
        // quickly saves 14 once instead of 1 and then 14. ObserveOn brings the save and its reload
        // back to the UI thread.
        this.WhenAnyValue(x => x.ChequeReminderDays)
            .Skip(1)
            .Throttle(System.TimeSpan.FromMilliseconds(400))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => SaveReminderDaysAsync());

        BeginLoading();
    }

    public IScreen? HostScreen { get; }

    /// <summary>
    /// Each read returns a new random five-character segment, taken from the first five characters
    /// of a fresh Guid.
    /// </summary>
    public string UrlPathSegment => System.Guid.NewGuid().ToString()[0..5];

    [Reactive] public List<TreasuryBalanceRow> Balances { get; set; } = new();
    /// <summary>Solde « caisse ».</summary>
    [Reactive] public string CashBalanceText { get; set; } = string.Empty;
    /// <summary>Total des comptes.</summary>
    [Reactive] public string BankTotalText { get; set; } = string.Empty;
    [Reactive] public string TotalText { get; set; } = string.Empty;
    /// <summary>Paiements reçus par chèque non encore remis en banque.</summary>
    [Reactive] public int ChequesInHand { get; set; }
    [Reactive] public string ChequesInHandText { get; set; } = string.Empty;
    /// <summary>
    /// Computed rather than [Reactive], so ReloadAsync raises its change notification by hand.
    /// </summary>
    public string ChequesInHandCountText
        => ChequesInHand.Sentence("ChequeInHandOne", "ChequeInHandMany");
    [Reactive] public int ChequesOverdue { get; set; }
    public bool HasChequesOverdue => ChequesOverdue > 0;
    [Reactive] public string ChequesOverdueText { get; set; } = string.Empty;
    /// <summary>Délai de relance (jours) — éditable.</summary>
    [Reactive] public int ChequeReminderDays { get; set; }

    /// <summary>
    /// Derived from Balances on each read, and notified explicitly after a reload, like the two
    /// properties below.
    /// </summary>
    public List<TreasuryBalanceRow> BelowThreshold
        => Balances.Where(b => b.IsBelowThreshold).ToList();
    public bool HasBelowThreshold => Balances.Any(b => b.IsBelowThreshold);
    public string BelowThresholdText
        => Balances.Count(b => b.IsBelowThreshold).Sentence("TreasuryBelowThresholdOne", "TreasuryBelowThresholdMany");

    [Reactive] public List<BankAccountRow> Accounts { get; set; } = new();
    [Reactive] public List<TransferRow> Transfers { get; set; } = new();
    /// <summary>La pagination n'apparaît que s'il y a au moins un virement.</summary>
    public bool HasTransfersPage => _all.Count > 0;
    public bool HasTransfers => Transfers.Count > 0;
    /// <summary>
    /// True only when at least two accounts are active. With one active and three inactive
    /// accounts, it is false.
    /// </summary>
    public bool CanTransfer => Accounts.Count(row => row.IsActive) >= 2;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddAccountCommand { get; }
    public ReactiveCommand<BankAccountRow, Unit> EditAccountCommand { get; }
    public ReactiveCommand<BankAccountRow, Unit> DeactivateCommand { get; }
    public ReactiveCommand<BankAccountRow, Unit> DeleteAccountCommand { get; }
    public ReactiveCommand<BankAccountRow, Unit> ReactivateCommand { get; }
    public ReactiveCommand<Unit, Unit> NewTransferCommand { get; }
    public ReactiveCommand<TransferRow, Unit> CancelTransferCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenForecastCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenReconciliationCommand { get; }

    protected override async Task OnLoadAsync() => await ReloadAsync();

    /// <summary>Resegmente la même liste déjà chargée — pas d'aller-retour réseau.</summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads in order: balances, cheque portfolio, accounts, then transfers. An exception stops the
    /// remaining steps, so later sections keep their previous values. Loaded(true) runs in every
    /// case.
    /// </summary>
    private async Task ReloadAsync()
    {
        try
        {
            var balances = await _treasury.GetBalancesAsync();
            Balances = balances.Accounts.Select(dto => new TreasuryBalanceRow(dto)).ToList();
            CashBalanceText = Money.Format(balances.CashBalance);
            // The bank total is summed here from the per-account balances, while the overall total
            // comes straight from the service.
            BankTotalText = Money.Format(balances.Accounts.Sum(a => a.Balance));
            TotalText = Money.Format(balances.Total);
            // The current reminder delay decides which cheques count as overdue, which is why a
            // change to it triggers a reload.
            var portfolio = await _cheques.GetPortfolioAsync(ChequeReminderDays);
            ChequesInHand = portfolio.Count;
            ChequesInHandText = Money.Format(portfolio.Amount);
            ChequesOverdue = portfolio.OverdueCount;
            ChequesOverdueText = string.Format(
                LanguageLocalizer.Instance["ChequesOverdueFormat"], portfolio.OverdueCount,
                ChequeReminderDays, Money.Format(portfolio.OverdueAmount));
            var accounts = await _treasury.GetAccountsAsync(true);
            Accounts = accounts.Select(dto => new BankAccountRow(dto)).ToList();
            var transfers = await _treasury.GetTransfersAsync();
            _all = transfers.Select(dto => new TransferRow(dto)).ToList();
            // A reload always returns to the first page before slicing.
            CurrentPage = 1;
            Slice();

            // These properties are computed from other state and have no [Reactive] setter, so
            // bindings only see new values through these explicit notifications.
            foreach (var p in new[] { nameof(HasTransfers), nameof(CanTransfer),
                                      nameof(HasChequesOverdue), nameof(ChequesInHandCountText),
                                      nameof(BelowThreshold), nameof(HasBelowThreshold),
                                      nameof(BelowThresholdText) })
                this.RaisePropertyChanged(p);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
        }
        finally
        {
            Loaded(true);
        }
    }

    private void Slice()
    {
        // If the list shrank under the current page, paging falls back to page 1. For example,
        // with a skip count of 20 and only 15 rows, that page would otherwise show nothing.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
            CurrentPage = 1;
        Transfers = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        // The total row count and the row count of this page feed the pager.
        UpdatePagingTotals(_all.Count, Transfers.Count);
        this.RaisePropertyChanged(nameof(HasTransfersPage));
    }

    private async Task SaveReminderDaysAsync()
    {
        var settings = AppSettingsManager.Instance;
        // The persisted value is clamped to at least 1, whatever the bound property holds.
        settings.Settings.ChequePortfolioReminderDays = System.Math.Max(1, ChequeReminderDays);
        try
        {
            await settings.SaveSettings();
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            // This message is shown as it is, not looked up in the localizer.
            DisplayError(ex.Message, 2);
        }
    }

    private async Task EditAccountAsync(BankAccountDto? edit)
    {
        // The editor gets a context built from the account, or from null when a new account is
        // being added.
        var vm = (AddEditBankAccountViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditBankAccountViewModel), new object[] { new BankAccountEditorContext(edit) });
        // A null result from the sliding panel returns without reloading. Any other result reloads
        // every list.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditBankAccountViewModel>(vm, false, false, true, true) == null)
            return;
        await ReloadAsync();
    }

    private async Task NewTransferAsync()
    {
        var vm = (NewTransferViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(NewTransferViewModel), Array.Empty<object>());
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<NewTransferViewModel>(vm, false, false, true, true) == null)
            return;
        await ReloadAsync();
    }

    private async Task DeleteAccountAsync(BankAccountRow? row)
    {
        if (row == null)
            return;
        // The confirmation needs a desktop main window as its owner. Without one, the delete does
        // nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        // The first callback runs the delete and the reload, and catches its own errors so that
        // they appear as messages. The other callback does nothing.
        var confirmation = new ConfirmationViewModel(
            async () =>
            {
                try
                {
                    await _treasury.DeleteAsync(row.Dto.Id);
                    await ReloadAsync();
                }
                catch (Exception ex)
                {
                    DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
                }
            },
            string.Format(LanguageLocalizer.Instance["BankAccountDeleteConfirmFormat"], row.Label),
            ConfirmationNature.Danger,
            null,
            () => Task.CompletedTask,
            null);
        var window = new ConfirmationWindow { DataContext = confirmation };
        // Shown as a modal dialog over the main window, and awaited until it closes.
        await window.ShowDialog(desktop.MainWindow);
    }

    private async Task DeactivateAsync(BankAccountRow? row)
    {
        if (row == null)
            return;
        try
        {
            // A successful call reloads, so the account list and CanTransfer reflect the new
            // state.
            await _treasury.DeactivateAsync(row.Dto.Id);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
        }
    }

    private async Task ReactivateAsync(BankAccountRow? row)
    {
        if (row == null)
            return;
        try
        {
            await _treasury.ReactivateAsync(row.Dto.Id);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
        }
    }

    private async Task CancelTransferAsync(TransferRow? row)
    {
        // A transfer that is already cancelled is ignored without calling the service.
        if (row == null || row.IsCancelled)
            return;
        try
        {
            await _treasury.CancelTransferAsync(row.Dto.Id);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message], 2);
        }
    }

    private async Task NavigateAsync(Type page)
    {
        // Without a host screen there is no router, so nothing is opened.
        if (HostScreen == null)
            return;
        // The page type is created with HostScreen as its constructor argument and must implement
        // IRoutableViewModel, or the cast throws.
        var vm = (IRoutableViewModel)ApplicationServiceProvider.CreateInstance(page, new object[] { HostScreen });
        await HostScreen.Router.Navigate.Execute(vm);
    }

    private async Task OpenReconciliationAsync()
    {
        if (HostScreen == null)
            return;
        var ledger = (LedgerViewModel)ApplicationServiceProvider.CreateInstance(typeof(LedgerViewModel), new object[] { HostScreen });
        // Set before navigating, so the ledger has the flag already when the router shows it.
        ledger.IsReconciliationOpen = true;
        await HostScreen.Router.Navigate.Execute(ledger);
    }
}
