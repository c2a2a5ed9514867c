/*
 * Drives a home dashboard widget. On load it reads counts and balances from the project, cashier
 * and client services, compares each against its value at the start of the month to get a trend,
 * and publishes all the figures as one HomeStats object. Separately, each change of the selected
 * payment date sets a label and reloads that day's payments into a new collection, dropping
 * answers for dates that have since been replaced. Loading is started from the constructor without
 * being awaited, so its errors are logged and shown in an alert. Three commands open other pages
 * through HostScreen.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Modules.Home.Models;
using CytaVex.Projects;
using CytaVex.Projects.ScheduleAppartments;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Home.ViewModels;

public class OverviewWidgetViewModel: LazyLoadedViewModelBase
{
    private readonly IProjectAppService _projectAppService;
    private readonly ICashierAppService _cashierAppService;
    private readonly IClientAppService _clientAppService;
    private readonly IScheduleApartmentAppService _scheduleApartmentAppService;
    [Reactive] public HomeStats HomeStats { get; set; }
    [Reactive] public ObservableCollection<UpcomingPayment> FilteredUpcomingPayments { get; set; }
    /// <summary>
    /// Holds the list of the most recent payment fetch; it serves only as a marker that lets a
    /// finishing fetch tell whether it is still the latest.
    /// </summary>
    private List<UpcomingPayment> TotalUpcomingPayments { get; set; }
    [Reactive] public DateTime UpcomingPaymentDate { get; set; }
    [Reactive] public string UpcomingPaymentPlaceHolder { get; set; }
    
    public ReactiveCommand<Unit, Unit> OpenProjectCommand { get; set; }
    public ReactiveCommand<Unit, Unit> OpenClientCommand { get; set; }
    public ReactiveCommand<Unit, Unit> OpenCashierCommand { get; set; }

    public OverviewWidgetViewModel(
        IProjectAppService projectAppService,
        ICashierAppService cashierAppService,
        IClientAppService clientAppService,
        IScheduleApartmentAppService scheduleApartmentAppService,
        IScreen screen)
    {
        // Set before the subscription below, because WhenAnyValue emits the current value at once,
        // so the first load runs with today's date.
        UpcomingPaymentDate = DateTime.Now;
        _projectAppService = projectAppService;
        _cashierAppService = cashierAppService;
        _clientAppService = clientAppService;
        _scheduleApartmentAppService = scheduleApartmentAppService;
        HostScreen = screen;
        TotalUpcomingPayments = new List<UpcomingPayment>();
        // Starts empty so bindings have a collection until the first fetch finishes.
        FilteredUpcomingPayments = new ObservableCollection<UpcomingPayment>();
        OpenProjectCommand = ReactiveCommand.CreateFromTask(OpenProject);
        OpenClientCommand = ReactiveCommand.CreateFromTask(OpenClient);
        OpenCashierCommand = ReactiveCommand.CreateFromTask(OpenCashier);
        // Runs once during construction and again on every date change.
        this.WhenAnyValue(x => x.UpcomingPaymentDate).WhereNotNull()
            .Subscribe(_ =>
            {
                var dateOnly = DateOnly.FromDateTime(UpcomingPaymentDate);
                var todayOnly = DateOnly.FromDateTime(DateTime.Now);

                if (dateOnly == todayOnly) {
                    UpcomingPaymentPlaceHolder = "Today";
                } else if (dateOnly == DateOnly.FromDateTime(DateTime.Now.Date.AddDays(1))) {
                    UpcomingPaymentPlaceHolder = "Tomorrow";
                } else {
                    UpcomingPaymentPlaceHolder = UpcomingPaymentDate.ToString("dd MMMM yyyy");
                }

                LoadUpcomingPayments(UpcomingPaymentDate);
            });
        // Nothing awaits this task, so every failure has to be handled inside InitializeSafeAsync.
        _ = InitializeSafeAsync();
    }

    private async Task InitializeSafeAsync()
    {
        try
        {
            await InitializeAsync();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Dashboard overview widget failed to load");
            Loaded(true);
            // The alert creates a window, so it is marshalled to the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() => ShowErrorAlert(exception.Message));
        }
    }

    private static async Task ShowErrorAlert(string message)
    {
        // Without a classic desktop lifetime there is no main window to own the dialog, so the
        // alert is skipped and only the log entry remains.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var alert = new AlertWindow { DataContext = new AlertWindowViewModel(message) };
        await alert.ShowDialog(desktop.MainWindow);
    }

    protected override async Task OnLoadAsync()
    {
        // Counts are compared against midnight UTC on the first of the current UTC month. Revenue
        // is compared against the local first of the month, ending one tick earlier so that it
        // covers everything up to the end of the previous local month.
        var now = DateTime.UtcNow;
        var currentMonthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        var today = DateTime.Today;
        var monthStart = new DateTime(today.Year, today.Month, 1);

        // The calls run one after another. If any of them throws, HomeStats is never assigned and
        // the error reaches InitializeSafeAsync.
        var deals = await _projectAppService.GetActiveDealsCount();
        var projects = await _projectAppService.GetProjectsCount();
        var revenue = await _cashierAppService.GetOverAllBalance();
        var clients = await _clientAppService.GetClientsCountAsync();

        var projectsBefore = await _projectAppService.GetProjectsCount(currentMonthStart);
        var clientsBefore = await _clientAppService.GetClientsCountAsync(currentMonthStart);
        var revenueBefore = await _cashierAppService.GetOverAllBalance(null, end: monthStart.AddTicks(-1));

        // A null trend clears its Has flag and sets the rate to 0.
        var projectsTrend = TrendMath.MonthOverMonth((decimal)projectsBefore, (decimal)projects);
        var clientsTrend = TrendMath.MonthOverMonth(clientsBefore, clients);
        var revenueTrend = TrendMath.MonthOverMonth(revenueBefore, revenue);

        // Replacing the whole object raises a single change notification for every figure.
        HomeStats = new HomeStats
        {
            ActiveDealsAmount = deals,
            HasActiveDealsTrend = false,
            TotalProjectsAmount = projects,
            HasTotalProjectsTrend = projectsTrend is not null,
            IsTotalProjectsIncreasing = projectsTrend?.Increasing ?? false,
            RateOfTotalProjects = projectsTrend?.Percent ?? 0,
            NetRevenueAmount = revenue,
            HasNetRevenueTrend = revenueTrend is not null,
            IsNetRevenueIncreasing = revenueTrend?.Increasing ?? false,
            RateOfNetRevenue = revenueTrend?.Percent ?? 0,
            TotalClientsAmount = clients,
            HasTotalClientsTrend = clientsTrend is not null,
            IsTotalClientsIncreasing = clientsTrend?.Increasing ?? false,
            RateOfTotalClients = clientsTrend?.Percent ?? 0,

            // The charts reload on their own (when their period changes), so each reads through
            // services of its own scope rather than this widget's.
            ActivityStats = new ActivityData(ApplicationServiceProvider.CreatePerCallService<ICashierAppService>()),
            ApartmentsStats = new ApartmentsData(ApplicationServiceProvider.CreatePerCallService<IProjectAppService>()),
        };
    }
    
    public IScreen HostScreen { get; }

    /// <summary>
    /// This method is async void and callers never wait for it, so every exception is caught here.
    /// </summary>
    private async void LoadUpcomingPayments(DateTime date)
    {
        // Each fetch fills a list of its own, and only the latest fetch is shown, so an earlier
        // date's answer that comes late neither mixes in nor replaces the newer one.
        var payments = new List<UpcomingPayment>();
        // For example, if date A is picked and then date B, fetch A publishes list LA and fetch B
        // publishes LB. When A's answer arrives, TotalUpcomingPayments is LB, so A returns without
        // touching the collection.
        TotalUpcomingPayments = payments;
        try
        {
            // The date subscription fires while the figures load, so the day's payments are read
            // through a scope of their own.
            var apartments = await ApplicationServiceProvider.CreatePerCallService<IScheduleApartmentAppService>().GetScheduleApartmentsByDateAsync(date);
            foreach (var apartment in apartments)
            {
                // The amount falls back from the pending amount to the cashier amount to 0. The
                // name falls back from the client to the apartment to an empty string.
                payments.Add(new UpcomingPayment
                {
                    Amount = apartment.PendingAmount ?? apartment.Cashier?.Amount ?? 0,
                    Date = DateOnly.FromDateTime(date),
                    FromName = apartment.Client?.FullName ?? apartment.Apartment?.Name ?? string.Empty,
                });
            }

            if (!ReferenceEquals(payments, TotalUpcomingPayments)) return;
            // A new collection is assigned rather than the old one being refilled, so the
            // [Reactive] property signals the change.
            FilteredUpcomingPayments = new ObservableCollection<UpcomingPayment>(payments);
        }
        catch (Exception)
        {
            if (!ReferenceEquals(payments, TotalUpcomingPayments)) return;
            // When the latest fetch fails, the widget shows an empty list instead of the previous
            // date's payments, and the exception is not logged.
            FilteredUpcomingPayments = new ObservableCollection<UpcomingPayment>();
        }
    }
    
    /// <summary>
    /// Each command hands HostScreen and a page name to ContributedPages.OpenAsync and stays
    /// running until that task completes.
    /// </summary>
    private Task OpenProject() => ContributedPages.OpenAsync(HostScreen, "ProjectListViewModel");
    private Task OpenClient() => ContributedPages.OpenAsync(HostScreen, "ClientListViewModel");
    private Task OpenCashier() => ContributedPages.OpenAsync(HostScreen, "CashierViewModel");
}
