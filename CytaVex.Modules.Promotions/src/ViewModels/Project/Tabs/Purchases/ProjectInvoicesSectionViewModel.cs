/*
 * Shows a project's received invoices as a paged list held in memory. LoadData stores the project
 * id and calls ReloadAsync, which fetches the invoices once, keeps them newest first in _all,
 * computes the grand total and calls Slice on page 1. A change to the state filter or the search
 * text resets the page and calls Slice again without a new fetch. Opening an invoice hands it to
 * IEntityUi and then reloads.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

/// <summary>
/// Factures reçues du projet servies par
/// <see cref="IInvoiceReconciliationAppService.GetInvoicesForProjectAsync" /> (DTO <see cref="UnattachedInvoiceDto" />).
/// <see cref="OpenInvoiceCommand" /> résout <see cref="IEntityUi" /> à chaque ouverture (<c>CanOpen("invoice")</c>
/// décidé au runtime). Filtre d'état (brouillon / émise) et recherche appliqués localement à la liste chargée.
/// </summary>
public sealed partial class ProjectInvoicesSectionViewModel : PagedListViewModelBase
{
    private readonly IInvoiceReconciliationAppService _reconciliation;
    /// <summary>
    /// This is the full fetched list. Filtering and paging draw from it rather than calling the
    /// service again.
    /// </summary>
    private List<ProjectInvoiceRow> _all = [];
    /// <summary>
    /// This stays Guid.Empty until LoadData runs, so ReloadAsync does nothing before then.
    /// </summary>
    private Guid _projectId;

    public ProjectInvoicesSectionViewModel(IInvoiceReconciliationAppService reconciliation)
    {
        _reconciliation = reconciliation;
        OpenInvoiceCommand = ReactiveCommand.CreateFromTask<ProjectInvoiceRow>(OpenInvoiceAsync);
        RefreshCommand = ReactiveCommand.CreateFromTask(ReloadAsync);

        // Skip(1) drops the value WhenAnyValue emits on subscription, so building the view model
        // does not call Slice.
        this.WhenAnyValue(x => x.StateFilter)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(SearchCriteriaChanged);
        // Throttle waits for 250 ms of quiet, so three quick keystrokes call Slice once. Throttle
        // emits off the UI thread, hence ObserveOn.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(SearchTextChanged);
    }

    [Reactive] public ObservableCollection<ProjectInvoiceRow> Invoices { get; set; } = [];

    [Reactive] public bool HasInvoices { get; set; }

    [Reactive] public string? SearchText { get; set; } = string.Empty;

    [Reactive] public ProjectInvoiceStateOption StateFilter { get; set; } = null!;

    /// <summary>
    /// A null Value matches every state, false means issued and true means draft, as the labels
    /// give.
    /// </summary>
    public List<ProjectInvoiceStateOption> StateOptions { get; } =
    [
        new(null, LanguageLocalizer.Instance["All"]),
        new(false, LanguageLocalizer.Instance["InvoiceIssued"]),
        new(true, LanguageLocalizer.Instance["InvoiceDraft"])
    ];

    [Reactive] public int ActiveCount { get; private set; }

    [Reactive] public string TotalText { get; set; } = Money.Exact(0m);

    public ReactiveCommand<ProjectInvoiceRow, Unit> OpenInvoiceCommand { get; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> ResetCommand => ReactiveCommand.Create(() =>
    {
        SearchText = string.Empty;
        StateFilter = null!;
        CurrentPage = 1;
        Slice();
    });

    /// <summary>
    /// Nothing loads on activation, because data arrives only through LoadData.
    /// </summary>
    protected override Task OnLoadAsync() => Task.CompletedTask;

    /// <summary>
    /// Paging never calls the service and only reruns Slice.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    public Task LoadData(Guid projectId)
    {
        _projectId = projectId;
        CurrentPage = 1;
        return ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        if (_projectId == Guid.Empty)
        {
            return;
        }

        ClearLoadError();
        try
        {
            Loaded(false);
            var invoices = await _reconciliation.GetInvoicesForProjectAsync(_projectId);
            _all = invoices.OrderByDescending(invoice => invoice.Date).Select(invoice => new ProjectInvoiceRow(invoice)).ToList();
            // The total covers every fetched invoice regardless of filter or page: invoices of 100
            // and 50.50 give the text for 150.50.
            TotalText = Money.Exact(invoices.Sum(invoice => invoice.TotalInclTax));
            CurrentPage = 1;
            Slice();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des factures du projet {ProjectId}", _projectId);
            // The exception message serves as the localization key.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }

        // This runs after success and after a caught failure alike.
        Loaded(true);
    }

    private async Task OpenInvoiceAsync(ProjectInvoiceRow? row)
    {
        var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
        // A null row, or an IEntityUi that cannot open invoices, makes the command do nothing.
        if (row is null || !entityUi.CanOpen("invoice"))
        {
            return;
        }

        await entityUi.OpenDetailAsync(new EntityRef("invoice", row.Dto.InvoiceId));
        // The reload runs once the detail call completes, so changes made there appear, and it
        // returns to page 1.
        await ReloadAsync();
    }

    private void SearchCriteriaChanged(ProjectInvoiceStateOption _)
    {
        CurrentPage = 1;
        Slice();
    }

    private void SearchTextChanged(string? _)
    {
        CurrentPage = 1;
        Slice();
    }
}
