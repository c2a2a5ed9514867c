/*
 * Loads a filtered and sorted page of deals from the deal service, then the pipeline and the
 * conversion figures, and replaces the bound collections with the results. Changing the search
 * text, stage filter or open-only flag resets to page 1 and reloads. Search changes are throttled
 * to 300 ms. Every load takes a new version number, and a load that finishes after a newer one has
 * started drops its page. The editor, move-stage and deal-detail commands share a one-slot lock
 * that is tried without waiting, and each reloads the list once its panel returns a result. Export
 * sends the same filters and sort but asks for up to 100,000 rows and writes them to CSV.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Application;
using Splat;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Module.Crm.Services;
using CytaVex.Crm;
using CytaVex.Modularity;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// The CRM deal (opportunity) board: a paged list of deals with the pipeline
/// counts per stage and the conversion figures (win rate, won and open value,
/// median time to close).
/// </summary>
public class DealsViewModel : PagedListViewModelBase, IRoutableViewModel, IEnableLogger
{
    /// <summary>
    /// Deal service used for paging, pipeline counts, conversion figures and deletion.
    /// </summary>
    private readonly IDealAppService _deals;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// Has one slot and is only tried with WaitAsync(0), so a second editor, move-stage or
    /// open-deal request made while one is in progress is dropped rather than queued.
    /// OpenClientAsync and DeleteAsync do not take it.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// LoadAsync increments this before its first await and compares it again after the page
    /// request, so only the newest load applies its page.
    /// </summary>
    private int _loadVersion;

    protected override IReadOnlyCollection<string> WatchedEntities => ["Deal"];

    public DealsViewModel(IDealAppService deals, IEntityUi entityUi, IScreen? screen = null)
    {
        _deals = deals;
        _entityUi = entityUi;
        HostScreen = screen;

        Deals = new ObservableCollection<DealRow>();
        Pipeline = new ObservableCollection<DealPipelineColumn>();
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);
        RescoreCommand = ReactiveCommand.CreateFromTask(RescoreAsync);
        OpenCommand = ReactiveCommand.CreateFromTask<DealRow>(OpenDealAsync);
        OpenClientCommand = ReactiveCommand.CreateFromTask<DealRow>(OpenClientAsync);
        Columns = DeclareColumns();
        MoveStageCommand = ReactiveCommand.CreateFromTask<DealRow>(OpenMoveStageAsync);
        DeleteCommand = ReactiveCommand.CreateFromTask<DealRow>(DeleteAsync);
        // Passing null gives the editor an empty context, so it creates a deal; EditDealCommand
        // passes the row instead.
        NewDealCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        EditDealCommand = ReactiveCommand.CreateFromTask<DealRow>(row => OpenEditorAsync(row));
        // Each filter reset that changes a value fires its own subscription below, which also
        // starts a load, so several loads may overlap here. The version counter keeps only the
        // page of the newest one.
        ResetFiltersCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            SearchText = string.Empty;
            StageFilter = null;
            OpenOnly = false;
            await LoadAsync();
        });
        // Skip(1) ignores the value emitted on subscription, so building the view model does not
        // load from here. With the throttle, typing "abc" quickly gives one load 300 ms after the
        // last key. The throttled value is moved back to the UI thread before it touches bound
        // state.
        this.WhenAnyValue(x => x.SearchText).Skip(1).Throttle(TimeSpan.FromMilliseconds(300)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(__ => { CurrentPage = 1; _ = LoadAsync(); });
        // Stage changes reload at once. RaiseFilterState is called because the computed filter
        // properties raise no notifications of their own.
        this.WhenAnyValue(x => x.StageFilter).Skip(1).Subscribe(__ =>
        {
            RaiseFilterState();
            CurrentPage = 1;
            _ = LoadAsync();
        });
        this.WhenAnyValue(x => x.OpenOnly).Skip(1).Subscribe(__ =>
        {
            RaiseFilterState();
            CurrentPage = 1;
            _ = LoadAsync();
        });
        ApplyFiltersCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });
        // Only clears the value; the StageFilter subscription then raises the filter state and
        // reloads. The open-only clear below works the same way.
        ClearStageFilterCommand = ReactiveCommand.Create(() => { StageFilter = null; });
        ClearOpenOnlyCommand = ReactiveCommand.Create(() => { OpenOnly = false; });
        BeginLoading();
    }

    /// <summary>
    /// Logs the exception and shows its raw message as the load error; nothing here is awaited.
    /// </summary>
    protected override Task ReportLoadFailureAsync(Exception exception)
    {
        AppLog.Error(exception, "Deals initialization failed");
        DisplayLoadError(exception.Message);

        return Task.CompletedTask;
    }

    public IScreen? HostScreen { get; }

    /// <summary>
    /// A fresh five-character GUID prefix on every read, so two reads almost never match.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    [Reactive] public ObservableCollection<DealRow> Deals { get; set; }
    [Reactive] public ObservableCollection<DealPipelineColumn> Pipeline { get; set; }
    [Reactive] public bool HasDeals { get; set; }
    [Reactive] public string SearchText { get; set; } = string.Empty;
    [Reactive] public DealStageOption? StageFilter { get; set; }
    [Reactive] public bool OpenOnly { get; set; }
    public bool HasStageFilter => StageFilter != null;
    public bool HasOpenOnlyFilter => OpenOnly;
    public string StageFilterLabel => StageFilter?.Label ?? string.Empty;
    public string OpenOnlyLabel => LanguageLocalizer.Instance["OpenOnly"];
    /// <summary>
    /// Search text is not counted. With a stage chosen and OpenOnly on, the count is 2.
    /// </summary>
    public int ActiveFilterCount => (HasStageFilter ? 1 : 0) + (OpenOnly ? 1 : 0);
    public bool HasActiveFilters => ActiveFilterCount > 0;

    /// <summary>
    /// The five properties named here are computed from StageFilter and OpenOnly, so bindings only
    /// refresh when this is called.
    /// </summary>
    private void RaiseFilterState()
    {
        foreach (var property in new[] { nameof(ActiveFilterCount), nameof(HasActiveFilters), nameof(HasStageFilter), nameof(HasOpenOnlyFilter), nameof(StageFilterLabel) })
        {
            this.RaisePropertyChanged(property);
        }
    }
    public ReactiveCommand<Unit, Unit> ApplyFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearStageFilterCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearOpenOnlyCommand { get; }
    [Reactive] public DealConversionDto Conversion { get; set; } = new();
    /// <summary>
    /// P0 formats the rate with no decimals in the current culture, e.g. 0.375 shows as 38 percent.
    /// </summary>
    public string WinRateText => $"{Conversion.WinRate:P0}";
    public string WonValueText => Money.Format(Conversion.WonValue);
    public string OpenValueText => Money.Format(Conversion.OpenValue);
    /// <summary>
    /// A median of zero shows as a dash. Otherwise N0 rounds it, e.g. 12.4 becomes "12" followed by
    /// the localized short days label.
    /// </summary>
    public string CycleText => Conversion.MedianDaysToClose == 0 ? "—" : $"{Conversion.MedianDaysToClose:N0} {LanguageLocalizer.Instance["DaysShort"]}";

    /// <summary>
    /// Each option pairs a DealStage value with a label key. The chosen option's Value is sent as
    /// the request's Stage.
    /// </summary>
    public IReadOnlyList<DealStageOption> Stages { get; } =
    [
        new(DealStage.Opened, "DealStageOpened"),
        new(DealStage.Qualified, "DealStageQualified"),
        new(DealStage.Viewing, "DealStageViewing"),
        new(DealStage.Offer, "DealStageOffer"),
        new(DealStage.Negotiating, "DealStageNegotiating"),
        new(DealStage.Won, "DealStageWon"),
        new(DealStage.Lost, "DealStageLost"),
    ];

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> RescoreCommand { get; }
    /// <summary>
    /// Title cannot be hidden, and Project starts hidden because it passes defaultVisible false.
    /// </summary>
    private static ListColumnSet DeclareColumns() => new(
        "Deals",
        null,
        true,
        new ColumnOption("Title", "Title", alwaysVisible: true),
        new ColumnOption("Client", "Client"),
        new ColumnOption("Property", "Property"),
        new ColumnOption("Project", "Project", defaultVisible: false),
        new ColumnOption("Score", "Score"),
        new ColumnOption("ExpectedClose", "ExpectedClose"),
        new ColumnOption("Amount", "Amount"),
        new ColumnOption("Stage", "Stage"));

    /// <summary>
    /// Runs the lead-scoring sweep and then reloads. A failure is only logged, never shown to the
    /// user.
    /// </summary>
    private async Task RescoreAsync()
    {
        try
        {
            await ApplicationServiceProvider.ResolveService<ILeadScoringService>().SweepAsync();
            await LoadAsync();
        }
        catch (Exception ex) { AppLog.Error(ex, "Rescorage des affaires"); }
    }

    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<DealRow, Unit> OpenCommand { get; }
    public ReactiveCommand<DealRow, Unit> OpenClientCommand { get; }
    public ReactiveCommand<DealRow, Unit> MoveStageCommand { get; }
    public ReactiveCommand<DealRow, Unit> DeleteCommand { get; }
    public ReactiveCommand<Unit, Unit> NewDealCommand { get; }
    public ReactiveCommand<DealRow, Unit> EditDealCommand { get; }

    /// <summary>
    /// Routes the base class's page loads to the same LoadAsync used by filters and commands.
    /// </summary>
    protected override Task LoadPageAsync() => LoadAsync();

    /// <summary>
    /// Blank search text is sent as null and other text is trimmed. With no current sort, SortKey
    /// is null and SortDescending is false.
    /// </summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        var version = ++_loadVersion;
        try
        {
            Loaded(false);
            var page = await _deals.GetPagedAsync(new PagedDealRequestDto
            {
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                OpenOnly = OpenOnly,
                Stage = StageFilter?.Value,
                Search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending == true,
            });
            // A load superseded by a newer one (a filter changed meanwhile) discards its results.
            if (version != _loadVersion) return;
            // The collections are replaced rather than changed in place, so the setter raises the
            // property change.
            Deals = new ObservableCollection<DealRow>(page.Items.Select(d => new DealRow(d)));
            HasDeals = Deals.Count > 0;
            // The total comes from the server and the count from this page; both go to the base
            // paging state.
            UpdatePagingTotals(page.TotalCount, Deals.Count);

            var pipeline = await _deals.GetPipelineAsync();
            Pipeline = new ObservableCollection<DealPipelineColumn>(pipeline.Select(p => new DealPipelineColumn(p)));

            // The conversion figures, served by the CRM service.
            var conversion = await _deals.GetConversionAsync(null, null);
            Conversion = conversion;
            // These four texts are computed from Conversion and have no notifications of their
            // own.
            this.RaisePropertyChanged(nameof(WinRateText));
            this.RaisePropertyChanged(nameof(WonValueText));
            this.RaisePropertyChanged(nameof(OpenValueText));
            this.RaisePropertyChanged(nameof(CycleText));
        }
        catch (Exception ex)
        {
            // A failed superseded load stays silent so its error cannot cover the newer load's
            // result.
            if (version != _loadVersion) return;
            DisplayError(ex.Message);
            // The exception message is used as a localization key for the load error.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            // Runs on every path, including the early return of a superseded load.
            Loaded(true);
        }
    }

    /// <summary>
    /// Adds or edits a deal in a sliding panel; the list is reloaded once the
    /// panel returns a result.
    /// </summary>
    private async Task OpenEditorAsync(DealRow? edit)
    {
        // WaitAsync(0) returns false at once when another panel holds the lock.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            // The editor context wraps the row's Dto, or null for a new deal.
            var viewModel = (AddEditDealViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditDealViewModel),
                new DealEditorContext(edit?.Dto));
            // A null result means the panel closed without saving, so there is no reload. The
            // finally block still releases the lock.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditDealViewModel>(viewModel) == null)
            {
                return;
            }

            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Moves a deal to another stage in a sliding panel.
    /// </summary>
    private async Task OpenMoveStageAsync(DealRow? row)
    {
        // Checked before taking the lock, so a null row never holds it.
        if (row == null)
        {
            return;
        }

        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            var viewModel = (MoveDealStageViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(MoveDealStageViewModel), row.Dto);
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<MoveDealStageViewModel>(viewModel) == null)
            {
                return;
            }

            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Asks for confirmation in a modal dialog before deleting the deal.
    /// </summary>
    private async Task DeleteAsync(DealRow? row)
    {
        // Without a classic desktop lifetime there is no main window to own the dialog, so nothing
        // is confirmed and nothing is deleted.
        if (row == null || Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        // The delete and the reload after it are handed over as the confirmation view model's
        // callback rather than run here.
        var window = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(
                async () =>
                {
                    await _deals.DeleteAsync(row.Dto.Id);
                    await LoadAsync();
                },
                LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
                ConfirmationNature.Delete)
        };

        // Modal over the main window; this method resumes only after the dialog closes.
        await window.ShowDialog(lifetime.MainWindow);
    }

    private async Task OpenDealAsync(DealRow? row)
    {
        // Does nothing when the entity UI reports that deals cannot be opened.
        if (row == null || !_entityUi.CanOpen("deal"))
        {
            return;
        }

        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            // The reload waits for OpenDetailAsync to complete, so changes made in the detail view
            // show in the list.
            await _entityUi.OpenDetailAsync(new EntityRef("deal", row.Dto.Id));
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Unlike deals, opening a client takes no navigation lock and does not reload the list
    /// afterwards.
    /// </summary>
    private async Task OpenClientAsync(DealRow? row)
    {
        if (row == null || !_entityUi.CanOpen("client"))
        {
            return;
        }

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef("client", row.Dto.ClientId));
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private async Task ExportAsync()
    {
        try
        {
            // Ignores the current page and asks from row 0 for at most 100,000 rows, using the
            // list's filters and sort.
            var page = await _deals.GetPagedAsync(new PagedDealRequestDto
            {
                SkipCount = 0,
                MaxResultCount = 100_000,
                OpenOnly = OpenOnly,
                Stage = StageFilter?.Value,
                Search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending == true,
            });
            // The header order matches each row array, e.g. the fifth column holds the stage value
            // as the DTO returns it.
            await CsvExporter.ExportAsync(
                "deals",
                ["Client", "Deal", "Property", "Project", "Stage", "Amount", "Expected", "LossReason"],
                page.Items.Select(d => new object[]
                {
                    d.ClientName, d.Title, d.PropertyName, d.ProjectName, d.Stage, d.Amount, d.ExpectedCloseDate, d.LossReason
                }).ToList());
        }
        catch (Exception ex)
        {
            // A failed export is both logged and shown to the user.
            AppLog.Error(ex, "Deals export failed");
            DisplayError(ex.Message);
        }
    }
}
