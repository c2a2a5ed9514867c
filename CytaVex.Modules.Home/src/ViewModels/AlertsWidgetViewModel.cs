/*
 * Builds the home screen's list of things needing attention by querying each module service in
 * turn and turning non-zero counts into display rows. The constructor wires a refresh command and
 * an open command, then calls BeginLoading. OnLoadAsync, the base class's load hook, and the
 * refresh command both run the same LoadAsync. Each source adds zero, one or two rows, and each
 * row carries a page key that the open command passes to ContributedPages. If any query throws,
 * the rebuild stops and the earlier list stays bound.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Cashiers;
using CytaVex.Chantier;
using CytaVex.Crm;
using CytaVex.Files;
using CytaVex.Hr;
using CytaVex.Projects;
using CytaVex.Rentals;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Home.ViewModels;

/// <summary>"Alertes du jour" — items that need attention today, from every module.
/// Each alert row deep-links to the page that resolves it, via the
/// <see cref="ContributedPages"/> key convention. The list is rebuilt on each
/// refresh, so resolved items disappear on their own.</summary>
public class AlertsWidgetViewModel : LazyLoadedViewModelBase
{
    /// <summary>
    /// Used for the "N2" amounts on the overdue-instalment and pending-cheque rows. Because this
    /// field is named Money, it hides the Money class inside this type, so the other rows must
    /// write that class's Format method with its full namespace.
    /// </summary>
    private static readonly CultureInfo Money = CultureInfo.GetCultureInfo("fr-DZ");

    /// <summary>
    /// Each service is queried once per load, except _cheques, which is queried twice: once for the
    /// portfolio and once for outstanding cheques.
    /// </summary>
    private readonly IPaymentReminderService _reminders;
    private readonly IChequeService _cheques;
    private readonly IFilesService _files;
    private readonly IWarrantyRegistryService _warranties;
    private readonly IRentArrearsAppService _rentArrears;
    private readonly IEmployeeService _employees;
    private readonly IReservationOptionService _reservations;
    private readonly ITreasuryService _treasury;

    public AlertsWidgetViewModel(
        IPaymentReminderService reminders,
        IChequeService cheques,
        IFilesService files,
        IWarrantyRegistryService warranties,
        IRentArrearsAppService rentArrears,
        IEmployeeService employees,
        IReservationOptionService reservations,
        ITreasuryService treasury,
        IScreen screen)
    {
        _reminders = reminders;
        _cheques = cheques;
        _treasury = treasury;
        _rentArrears = rentArrears;
        _files = files;
        _warranties = warranties;
        _employees = employees;
        _reservations = reservations;
        // OpenAlertCommand needs HostScreen so ContributedPages can navigate within this screen.
        HostScreen = screen;

        // A ReactiveCommand will not start again while one of its own runs is still in progress.
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // PageTarget holds a view-model name string, which ContributedPages resolves to a page.
        OpenAlertCommand = ReactiveCommand.CreateFromTask<AlertRow>(alert =>
            ContributedPages.OpenAsync(HostScreen, alert.PageTarget));

        // This runs last so that every service field and command is set before any load can use
        // them.
        this.BeginLoading();
    }

    public IScreen HostScreen { get; }

    /// <summary>
    /// LoadAsync replaces the whole collection rather than editing it, so the [Reactive] setter
    /// raises a single change notification for the new list.
    /// </summary>
    [Reactive] public ObservableCollection<AlertRow> Alerts { get; set; } = new();
    /// <summary>
    /// HasAlerts and AllClear are both false until the first load succeeds. After that, they are
    /// always opposites.
    /// </summary>
    [Reactive] public bool HasAlerts { get; set; }
    [Reactive] public bool AllClear { get; set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<AlertRow, Unit> OpenAlertCommand { get; }

    protected override async System.Threading.Tasks.Task OnLoadAsync() => await LoadAsync();

    private async System.Threading.Tasks.Task LoadAsync()
    {
        try
        {
            var lang = LanguageLocalizer.Instance;
            var alerts = new List<AlertRow>();
            // Clamped to at least 1, so a setting of 0 or -3 becomes 1, while 10 stays 10. The
            // same value is used for the query and for the detail text.
            var cashWindow = System.Math.Max(1, AppSettingsManager.Instance.Settings.ChequePortfolioReminderDays);

            // The sources are read one after the other: they share the screen's database context,
            // which runs one query at a time.

            // Overdue instalments — CRM
            var overdue = await _reminders.GetOverdueAsync();
            // Detail sums every overdue amount and counts distinct clients. For example,
            // instalments of 100 and 50 for client A and 25 for client B give a total of 175 and
            // "2" clients.
            if (overdue.Count > 0)
                alerts.Add(new AlertRow
                {
                    Text = $"{overdue.Count} {lang["AlertOverdueInstalments"]}",
                    Detail = $"{overdue.Sum(o => o.Amount).ToString("N2", Money)} DA — "
                             + $"{overdue.Select(o => o.ClientId).Distinct().Count()} {lang["AlertClients"]}",
                    BrushKey = "RedBrush",
                    IconKey = "AlertIcon",
                    PageTarget = "FollowUpTasksViewModel",
                });

            // Options expired in the last 7 days — promotion manager
            var expiredOptions = await _reservations.CountRecentlyExpiredAsync(7);
            // The 7 is the look-back window in days passed to the service.
            if (expiredOptions > 0)
                alerts.Add(new AlertRow
                {
                    Text = $"{expiredOptions} {lang["AlertOptionsExpired"]}",
                    BrushKey = "GoldBrush",
                    IconKey = "AlertIcon",
                    PageTarget = "ProjectListViewModel",
                });

            // Accounts below their threshold — Treasury
            var balances = await _treasury.GetBalancesAsync();
            // ToList takes the filtered accounts once, so the count and the joined detail text
            // come from the same snapshot.
            var lowAccounts = balances.Accounts.Where(a => a.IsBelowThreshold).ToList();
            // Detail lists every low account as its label and formatted balance, separated by " ·
            // ".
            if (lowAccounts.Count > 0)
                alerts.Add(new AlertRow
                {
                    Text = Plural.Sentence(lowAccounts.Count, "AlertAccountBelowThresholdOne", "AlertAccountBelowThresholdMany"),
                    Detail = string.Join(" · ", lowAccounts.Select(a => $"{a.Label} {CytaVex.Apps.MVVM.Services.Data.Money.Format(a.Balance)}")),
                    BrushKey = "RedBrush",
                    IconKey = "CashierIcon",
                    PageTarget = "TreasuryViewModel",
                });

            // Cheques in hand past the configured reminder window — Cashier
            var portfolio = await _cheques.GetPortfolioAsync(cashWindow);
            // The row appears only when the service reports overdue cheques. The detail restates
            // the clamped window so the text matches the query that produced the count.
            if (portfolio.OverdueCount > 0)
                alerts.Add(new AlertRow
                {
                    Text = Plural.Sentence(portfolio.OverdueCount, "AlertChequesInHandOne", "AlertChequesInHandMany"),
                    Detail = $"{string.Format(lang["ChequesOverdueSinceFormat"], cashWindow)} — {CytaVex.Apps.MVVM.Services.Data.Money.Format(portfolio.OverdueAmount)}",
                    BrushKey = "GoldBrush",
                    IconKey = "MessageIcon",
                    PageTarget = "TreasuryViewModel",
                });

            // One call returns both pending and bounced figures. They become separate rows, gold
            // for pending and red for bounced, and both link to the cashier page.
            var outstanding = await _cheques.GetOutstandingAsync();
            if (outstanding.PendingCount > 0)
                alerts.Add(new AlertRow
                {
                    Text = $"{outstanding.PendingCount} {lang["AlertChequesPending"]}",
                    Detail = $"{outstanding.PendingAmount.ToString("N2", Money)} DA",
                    BrushKey = "GoldBrush",
                    IconKey = "MessageIcon",
                    PageTarget = "CashierViewModel",
                });
            if (outstanding.BouncedCount > 0)
                alerts.Add(new AlertRow
                {
                    Text = $"{outstanding.BouncedCount} {lang["AlertChequesBounced"]}",
                    BrushKey = "RedBrush",
                    IconKey = "AlertIcon",
                    PageTarget = "CashierViewModel",
                });

            // Documents — Files (already expired, or expiring within 30 days)
            var expiring = await _files.GetExpiringAsync(30);
            // Compares dates only, so a document expiring today counts as expiring soon, not
            // expired. The null-forgiving Value relies on every returned document having an expiry
            // date; if one does not, the exception is caught below.
            var expired = expiring.Count(d => d.ExpiryDate!.Value.Date < DateTime.Today);
            if (expired > 0)
                alerts.Add(new AlertRow
                {
                    Text = $"{expired} {lang["AlertDocumentsExpired"]}",
                    BrushKey = "RedBrush",
                    IconKey = "DocumentFileIcon",
                    PageTarget = "DocumentsViewModel",
                });
            // The remainder of the 30-day result. For example, 5 documents returned with 2 already
            // expired leaves 3 expiring.
            var expiringSoon = expiring.Count - expired;
            if (expiringSoon > 0)
                alerts.Add(new AlertRow
                {
                    Text = $"{expiringSoon} {lang["AlertDocumentsExpiring"]}",
                    BrushKey = "GoldBrush",
                    IconKey = "DocumentFileIcon",
                    PageTarget = "DocumentsViewModel",
                });

            // Tenants in critical rental arrears — Gestion locative
            var arrearsOverview = await _rentArrears.GetArrearsAsync();
            // Only tenants flagged for manager attention are counted, not every tenant in arrears.
            var criticalTenants = arrearsOverview.Count(tenant => tenant.NeedsManagerAttention);
            if (criticalTenants > 0)
                alerts.Add(new AlertRow
                {
                    Text = Plural.Sentence(criticalTenants, "AlertArrearsCriticalOne", "AlertArrearsCriticalMany"),
                    BrushKey = "RedBrush",
                    IconKey = "AlertIcon",
                    PageTarget = "RentArrearsViewModel",
                });

            // Warranties winding down — Chantier. Banded: within 30 days, else within 60.
            var warranties = await _warranties.GetAsync();
            var within30 = warranties.Count(w => w.ExpiresWithin30Days);
            // Subtracts the 30-day count so the two rows do not double-count. For example, 4
            // flagged within 60 days and 1 within 30 gives 1 gold row item and 3 blue.
            var within60 = warranties.Count(w => w.ExpiresWithin60Days) - within30;
            if (within30 > 0)
                alerts.Add(new AlertRow
                {
                    Text = Plural.Sentence(within30, "AlertWarranties30One", "AlertWarranties30Many"),
                    BrushKey = "GoldBrush",
                    IconKey = "DocumentFileIcon",
                    PageTarget = "WarrantiesViewModel",
                });
            if (within60 > 0)
                alerts.Add(new AlertRow
                {
                    Text = Plural.Sentence(within60, "AlertWarranties60One", "AlertWarranties60Many"),
                    BrushKey = "BlueBrush",
                    IconKey = "DocumentFileIcon",
                    PageTarget = "WarrantiesViewModel",
                });

            // Employee contracts ending soon — HR
            var employees = await _employees.GetEmployeesAsync();
            // Counts employees whose contract-ending flag is set, as computed by the HR service.
            var endingSoon = employees.Count(employee => employee.IsContractEndingSoon);
            if (endingSoon > 0)
                alerts.Add(new AlertRow
                {
                    Text = Plural.Sentence(endingSoon, "AlertCddOne", "AlertCddMany"),
                    BrushKey = "GoldBrush",
                    IconKey = "UserGroupIcon",
                    PageTarget = "EmployeesViewModel",
                });

            // G50 monthly flat-rate tax — Tax & VAT
            var now = DateTime.Today;
            // The reminder shows only from the 1st to the 20th of the month; from the 21st onward
            // no row is added.
            if (now.Day <= 20)
            {
                // On the 15th this gives 5 days and a gold row; on the 14th it gives 6 and a blue
                // row; on the 20th it gives 0, which shows the "today" text. The detail names the
                // previous month in the localizer's culture, so on 15 March it shows February.
                var daysBefore = 20 - now.Day;
                alerts.Add(new AlertRow
                {
                    Text = daysBefore == 0
                        ? lang["AlertG50Today"]
                        : $"{lang["AlertG50Due"]} {daysBefore} {lang["AlertDays"]}",
                    Detail = now.AddMonths(-1).ToString("MMMM yyyy", lang.Culture),
                    BrushKey = daysBefore <= 5 ? "GoldBrush" : "BlueBrush",
                    IconKey = "DocumentFileIcon",
                    PageTarget = "VatDeclarationViewModel",
                });
            }

            // Assigned only after every source has succeeded, so the view never shows a half-built
            // list.
            Alerts = new ObservableCollection<AlertRow>(alerts);
            HasAlerts = alerts.Count > 0;
            AllClear = alerts.Count == 0;
        }
        catch (Exception ex)
        {
            // A failure in any source drops the rows gathered so far, and Alerts, HasAlerts and
            // AllClear keep their earlier values.
            DisplayError(ex.Message, 2);
        }
    }
}
