/*
 * Drives the rent arrears list. It loads the arrears list once from the arrears service into
 * memory. It then filters, sorts and pages that copy locally whenever a filter, the sort or the
 * page changes. Slice is the single path from the cached list to the visible Tenants rows, and
 * Raise follows it to refresh the computed flags. Reminder generation and demand letters go
 * through the same service, and generation reloads the list afterwards. Failures are logged and
 * shown through ErrorMessage rather than thrown.
 */
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Lists;
using CytaVex.Rentals;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System;
using System.Linq.Expressions;

namespace CytaVex.Modules.Rentals.ViewModels;

public class RentArrearsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    /// <summary>
    /// Maps each sortable column name to its key. The names match those declared in DeclareColumns.
    /// Aging30, Aging60 and Aging90 read Days60, Days90 and Older, the same pairing the bucket
    /// filter options use.
    /// </summary>
    private static readonly SortKeyMap<TenantArrearsDto> Order =
         SortKeyMap<TenantArrearsDto>.KeyedBy("TotalDue", e => e.TenantId)
            .DescendingByDefault()
            .Add("TotalDue", e => e.Total)
            .Add("Tenant", e => e.TenantName)
            .Add("Aging0", e => e.Current)
            .Add("Aging30", e => e.Days60)
            .Add("Aging60", e => e.Days90)
            .Add("Aging90", e => e.Older);

    private readonly IRentArrearsAppService _arrears;
    /// <summary>
    /// Holds the full result of the last successful load. Filters and paging only read it, and a
    /// failed load leaves the previous list in place.
    /// </summary>
    private List<TenantArrearsDto> _all = new();
    private ObservableCollection<TenantArrearsRow> tenants = new();
    /// <summary>
    /// TotalText starts as a formatted zero, so an amount shows before the first load finishes.
    /// </summary>
    private string total = Money.Format(0), result = string.Empty, error = string.Empty;
    private ArrearsBucket? bucket;
    private bool needsAttention, withoutReminder;

    public RentArrearsViewModel(IRentArrearsAppService arrears, IScreen? screen = null)
    {
        _arrears = arrears;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // Any parameter that is not a TenantArrearsRow, including null, is ignored.
        ToggleCommand = ReactiveCommand.Create<object?>(row =>
        {
            if (row is TenantArrearsRow item)
                item.IsExpanded = !item.IsExpanded;
        });
        ResetFiltersCommand = ReactiveCommand.Create(ResetFilters);
        GenerateRemindersCommand = ReactiveCommand.CreateFromTask(GenerateAsync);

        DemandLetterCommand = ReactiveCommand.CreateFromTask<TenantArrearsRow?>(DemandLetterAsync);

        // WhenAnyValue emits the current values on subscription, so Skip(1) drops that first
        // emission. After that, any change to one of the three filters returns to page 1 and
        // rebuilds the page from the cached list without calling the service.
        this.WhenAnyValue(x => x.BucketFilter, x => x.NeedsAttentionOnly, x => x.WithoutReminderOnly)
            .Skip(1)
            .Subscribe(_ =>
            {
                CurrentPage = 1;
                this.RaisePropertyChanged(nameof(ActiveFilterCount));
                Slice();
                Raise();
            });
        // Loading is started last, once the commands, the filter subscription and the columns are
        // in place.
        CurrentPage = 1;
        Columns = DeclareColumns();
        BeginLoading();
    }

    public IScreen? HostScreen { get; }

    /// <summary>
    /// Each read returns the first five characters of a new GUID, so the value differs between
    /// reads.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>
    /// Page changes only re-slice the cached list; no service call is made.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>Les lignes de la page affichée.</summary>
    public ObservableCollection<TenantArrearsRow> Tenants { get => tenants; set => this.RaiseAndSetIfChanged(ref tenants, value); }
    /// <summary>Le cumul des retards, tous locataires confondus.</summary>
    public string TotalText { get => total; set => this.RaiseAndSetIfChanged(ref total, value); }

    public string ResultMessage { get => result; set => this.RaiseAndSetIfChanged(ref result, value); }
    /// <summary>
    /// These flags are computed from other state, so Raise must notify them after their sources
    /// change.
    /// </summary>
    public bool HasResult => !string.IsNullOrWhiteSpace(ResultMessage);
    public bool HasTenants => Tenants.Count > 0;
    public string ErrorMessage { get => error; set => this.RaiseAndSetIfChanged(ref error, value); }
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>La tranche d'ancienneté filtrée ; null pour toutes.</summary>
    public ArrearsBucket? BucketFilter { get => bucket; set => this.RaiseAndSetIfChanged(ref bucket, value); }

    /// <summary>Les choix du filtre par tranche.</summary>
    public List<ArrearsBucketOption> BucketOptions { get; } = BuildBucketOptions();

    private static List<ArrearsBucketOption> BuildBucketOptions() =>
    [
        new(null, LanguageLocalizer.Instance["All"]),
        new(ArrearsBucket.Current, LanguageLocalizer.Instance["Aging0"]),
        new(ArrearsBucket.Days60, LanguageLocalizer.Instance["Aging30"]),
        new(ArrearsBucket.Days90, LanguageLocalizer.Instance["Aging60"]),
        new(ArrearsBucket.Older, LanguageLocalizer.Instance["Aging90"])
    ];

    public bool NeedsAttentionOnly { get => needsAttention; set => this.RaiseAndSetIfChanged(ref needsAttention, value); }

    public bool WithoutReminderOnly { get => withoutReminder; set => this.RaiseAndSetIfChanged(ref withoutReminder, value); }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<object?, Unit> ToggleCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> GenerateRemindersCommand { get; }

    public ReactiveCommand<TenantArrearsRow?, Unit> DemandLetterCommand { get; }

    /// <summary>
    /// The property setters may already fire the filter subscription. Slicing again here also
    /// rebuilds the page when no filter was set to begin with.
    /// </summary>
    private void ResetFilters()
    {
        BucketFilter = null;
        NeedsAttentionOnly = false;
        WithoutReminderOnly = false;
        CurrentPage = 1;
        this.RaisePropertyChanged(nameof(ActiveFilterCount));
        Slice();
        Raise();
    }

    /// <summary>
    /// Slice runs before TotalText is set. The total sums every loaded tenant, so it does not
    /// shrink when filters hide rows. On failure, the exception message is used as a localization
    /// key, and the cached list and rows are kept.
    /// </summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            ErrorMessage = string.Empty;
            var arrears = await _arrears.GetArrearsAsync(null);
            _all = arrears;
            Slice();
            TotalText = Money.Format(arrears.Sum(tenant => tenant.Total));
            Raise();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Chargement des impayés de loyers");
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
            Raise();
            DisplayLoadError(LanguageLocalizer.Instance[exception.Message]);
        }
    }

    /// <summary>Le catalogue des colonnes de la liste.</summary>
    private static ListColumnSet DeclareColumns() => new("RentArrears", "TotalDue", true,
    [
        new ColumnOption("Tenant", "Tenant", true, true, true),
        new ColumnOption("Status", "Status", true, false, false),
        new ColumnOption("Aging0", "Aging0", true, false, true),
        new ColumnOption("Aging30", "Aging30", true, false, true),
        new ColumnOption("Aging60", "Aging60", true, false, true),
        new ColumnOption("Aging90", "Aging90", true, false, true),
        new ColumnOption("TotalDue", "TotalDue", true, false, true)
    ]);

    /// <summary>Filtre, tri puis découpage en pages.</summary>
    private void Slice()
    {
        IEnumerable<TenantArrearsDto> remaining = _all;
        // A tenant is kept only when the chosen bucket itself holds a positive amount. A tenant
        // owing only in other buckets is dropped, even with a large total.
        if (BucketFilter is { } selected)
        {
            remaining = remaining.Where(tenant => AmountIn(tenant, selected) > 0);
        }

        if (NeedsAttentionOnly)
        {
            remaining = remaining.Where(tenant => tenant.NeedsManagerAttention);
        }

        if (WithoutReminderOnly)
        {
            remaining = remaining.Where(tenant => !tenant.HasOpenReminder);
        }

        // Sorting happens after filtering and before paging, so each page is a slice of the
        // sorted, filtered set.
        var ordered = Order.Apply(remaining, CurrentSort).ToList();
        // Une page vidée par un changement de filtre revient à la première page.
        if (CurrentPage > 1 && PageSkipCount >= ordered.Count)
        {
            // Example: with 15 matching tenants and a skip count of 20, the page would be empty,
            // so CurrentPage falls back to 1 and the skip below is taken after this reset.
            CurrentPage = 1;
        }

        var visible = ordered.Skip(PageSkipCount).Take(PageSize).ToList();
        // New row objects are created on every slice, so any expanded detail collapses after
        // filtering, sorting or paging.
        Tenants = new(visible.Select(dto => new TenantArrearsRow(dto)));
        // Passes the filtered count and the number of rows shown on this page.
        UpdatePagingTotals(ordered.Count, visible.Count);
    }

    /// <summary>La tranche choisie pour un locataire — le filtre regarde celle-là, pas le total.</summary>
    private static decimal AmountIn(TenantArrearsDto tenant, ArrearsBucket selected) => selected switch
    {
        ArrearsBucket.Current => tenant.Current,
        ArrearsBucket.Days60 => tenant.Days60,
        ArrearsBucket.Days90 => tenant.Days90,
        ArrearsBucket.Older => tenant.Older,
        _ => 0M
    };

    /// <summary>Ouvre la mise en demeure du locataire.</summary>
    private async Task DemandLetterAsync(TenantArrearsRow? row)
    {
        // A null row does nothing.
        if (row is null)
        {
            return;
        }

        try
        {
            await _arrears.OpenDemandLetterAsync(row.Dto.TenantId);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Mise en demeure locative {TenantId}", row.Dto.TenantId);
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
            Raise();
        }
    }

    private async Task GenerateAsync()
    {
        try
        {
            // The returned counts of created reminders and of those already open fill the result
            // message. The list is then reloaded so the reminder flags and the WithoutReminderOnly
            // filter reflect the new reminders; LoadAsync handles its own errors.
            var run = await _arrears.GenerateRemindersAsync(7);
            ResultMessage = string.Format(LanguageLocalizer.Instance["ArrearsRunFormat"], run.Created, run.AlreadyOpen);
            await LoadAsync();
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Génération des relances de loyers");
            ErrorMessage = LanguageLocalizer.Instance[exception.Message];
            Raise();
        }
    }

    /// <summary>
    /// The ResultMessage and ErrorMessage setters notify only themselves. HasResult, HasError and
    /// HasTenants are derived, so they need these explicit notifications.
    /// </summary>
    private void Raise()
    {
        foreach (string p in new[] { nameof(HasTenants), nameof(HasError), nameof(HasResult) })
            this.RaisePropertyChanged(p);
    }
}
