using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Formatting;
using CytaVex.Hr;
using System.Reactive.Linq;

namespace CytaVex.Modules.Hr.ViewModels;

/// <summary>Statut employeur optionnel, avec son libelle.</summary>
public sealed record EmployeeStatusOption(EmployeeStatus? Value, string Label);

/// <summary>Ligne d'un salarie pour la liste.</summary>
public sealed class EmployeeRow
{
    /// <summary>
    /// Values are computed once and are read-only, so a changed DTO needs a new row.
    /// </summary>
    public EmployeeRow(EmployeeDto dto)
    {
        // The DTO is kept whole so OpenAsync can read its Id when the row is opened.
        Dto = dto;
        FullName = dto.FullName;
        Number = dto.Number;
        Position = dto.Position;
        // A position of only spaces still counts as present here; only null or an empty string
        // hides it.
        HasPosition = !string.IsNullOrEmpty(dto.Position);
        // Resource keys are built from enum names, such as EmployeeContract plus the kind, so a
        // new enum member needs a matching key.
        ContractLabel = LanguageLocalizer.Instance[$"EmployeeContract{dto.ContractKind}"];
        StatusLabel = LanguageLocalizer.Instance[$"EmployeeStatus{dto.Status}"];
        // Unlisted statuses fall back to gray. Both chip keys come from one accent, so the
        // background and text colours stay paired.
        var accent = dto.Status switch
        {
            EmployeeStatus.Active => "GreenBrush",
            EmployeeStatus.Suspended => "BlueBrush",
            EmployeeStatus.Departed => "GoldBrush",
            _ => "GrayBrush",
        };
        StatusBgKey = ChipPalette.Soft(accent);
        StatusFgKey = ChipPalette.Strong(accent);
        IsContractEndingSoon = dto.IsContractEndingSoon;
        // With no end date this is an empty string, unlike the salary's dash.
        ContractEndText = dto.ContractEndAt is { } ended
            ? string.Format(LanguageLocalizer.Instance["EmployeeCddEndsFormat"],
                FrenchTypography.ShortDate(ended))
            : string.Empty;
        // A null salary shows a dash, while a present value goes through Money.Format.
        SalaryText = dto.MonthlySalary is { } monthly ? Money.Format(monthly) : "—";
    }

    public EmployeeDto Dto { get; }

    public string FullName { get; }
    public string Number { get; }
    public string Position { get; }
    public bool HasPosition { get; }
    public string ContractLabel { get; }
    public string StatusLabel { get; }
    public string StatusBgKey { get; }
    public string StatusFgKey { get; }
    /// <summary>Avertissement : fin de CDD proche.</summary>
    public bool IsContractEndingSoon { get; }
    public string ContractEndText { get; }
    public string SalaryText { get; }
}

/// <summary>
/// Liste des salariés : recherche, filtre de statut, ouverture de la fiche et création
/// (« + nouveau salarié »).
/// </summary>
public class EmployeesViewModel : CytaVex.Apps.MVVM.ViewModels.PagedListViewModelBase, ReactiveUI.IRoutableViewModel
{
    /// <summary>
    /// Service that supplies the paged employee list for LoadAsync.
    /// </summary>
    private readonly IEmployeeService _employees;
    /// <summary>
    /// Used by OpenAsync to check whether a detail view may be opened and to open it.
    /// </summary>
    private readonly CytaVex.Modularity.IEntityUi _entityUi;

    protected override IReadOnlyCollection<string> WatchedEntities => ["Employee"];

    public EmployeesViewModel(IEmployeeService employees, CytaVex.Modularity.IEntityUi entityUi, ReactiveUI.IScreen? screen = null)
    {
        _employees = employees;
        _entityUi = entityUi;
        // The null-forgiving operator lets HostScreen hold null when no screen is passed.
        HostScreen = screen!;
        // The first option's null Value reaches the request as a null Status, so choosing it
        // clears the status filter.
        StatusOptions =
        [
            new EmployeeStatusOption(null, LanguageLocalizer.Instance["All"]),
            new EmployeeStatusOption(EmployeeStatus.Active, LanguageLocalizer.Instance["EmployeeStatusActive"]),
            new EmployeeStatusOption(EmployeeStatus.OnTrial, LanguageLocalizer.Instance["EmployeeStatusOnTrial"]),
            new EmployeeStatusOption(EmployeeStatus.Suspended, LanguageLocalizer.Instance["EmployeeStatusSuspended"]),
            new EmployeeStatusOption(EmployeeStatus.Exited, LanguageLocalizer.Instance["EmployeeStatusExited"]),
        ];

        RefreshCommand = ReactiveUI.ReactiveCommand.CreateFromTask(LoadAsync);
        NewCommand = ReactiveUI.ReactiveCommand.CreateFromTask(NewAsync);
        // The row passed in may be null; OpenAsync then returns without doing anything.
        OpenCommand = ReactiveUI.ReactiveCommand.CreateFromTask<EmployeeRow>(OpenAsync);

        // WhenAnyValue emits the current values on subscription, and Skip(1) drops that emission.
        // Throttle waits until 250 ms pass with no change, so typing "Marie" triggers one load
        // rather than five. The page resets to 1 because the filtered total can be smaller than
        // the old page. The load runs without being awaited, and LoadAsync catches its own errors.
        ReactiveUI.WhenAnyMixin.WhenAnyValue(this, x => x.StatusFilter, x => x.Search)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(filters =>
            {
                CurrentPage = 1;
                _ = LoadAsync();
            });
        BeginLoading();
    }

    public ReactiveUI.IScreen HostScreen { get; }
    public string UrlPathSegment => "employees";

    public List<EmployeeStatusOption> StatusOptions { get; }
    [ReactiveUI.Fody.Helpers.Reactive] public EmployeeStatusOption? StatusFilter { get; set; }
    [ReactiveUI.Fody.Helpers.Reactive] public string Search { get; set; } = string.Empty;
    [ReactiveUI.Fody.Helpers.Reactive] public System.Collections.ObjectModel.ObservableCollection<EmployeeRow> Employees { get; private set; } = [];
    [ReactiveUI.Fody.Helpers.Reactive] public string SummaryText { get; private set; } = string.Empty;
    /// <summary>
    /// This is computed and raises no change event of its own, so LoadAsync raises it by hand after
    /// each load.
    /// </summary>
    public bool HasEmployees => Employees.Count > 0;

    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RefreshCommand { get; }
    public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> NewCommand { get; }
    public ReactiveUI.ReactiveCommand<EmployeeRow, System.Reactive.Unit> OpenCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    protected override Task LoadPageAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        // An earlier error is cleared first, so a successful reload does not still show it.
        ClearLoadError();
        try
        {
            // Loaded(false) is paired with Loaded(true) in the finally block, so the loading state
            // ends even when the call throws.
            Loaded(false);
            var page = await _employees.GetPagedAsync(new PagedEmployeesRequestDto
            {
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending ?? false,
                Status = StatusFilter?.Value,
                Search = string.IsNullOrWhiteSpace(Search) ? null : Search.Trim()
            });
            // A new collection replaces the old one rather than being edited in place, so the
            // bound view gets a single property change.
            Employees = new System.Collections.ObjectModel.ObservableCollection<EmployeeRow>(page.Items.Select(e => new EmployeeRow(e)));
            SummaryText = string.Format(LanguageLocalizer.Instance["EmployeesSummaryFormat"], page.TotalCount, page.ActiveCount);
            // The total count and the number of rows on this page go to the paging base to update
            // its totals.
            UpdatePagingTotals(page.TotalCount, Employees.Count);
        }
        catch (Exception ex)
        {
            CytaVex.Apps.MVVM.Services.Logging.AppLog.Error(ex, "Chargement des salariés");
            // The exception message is used as a localization key, so the shown text depends on a
            // matching resource.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            // This runs in finally, so the empty state is re-evaluated after failures too.
            ReactiveUI.IReactiveObjectExtensions.RaisePropertyChanged(this, nameof(HasEmployees));
            Loaded(true);
        }
    }

    private async Task NewAsync()
    {
        var editor = (AddEditEmployeeViewModel)CytaVex.Apps.MVVM.Services.Application.ApplicationServiceProvider.CreateInstance(
            typeof(AddEditEmployeeViewModel), new EmployeeEditorContext(null))!;
        // The reload waits until the sliding editor is done, so a newly saved employee shows in
        // the list.
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditEmployeeViewModel>(editor);
        await LoadAsync();
    }

    private async Task OpenAsync(EmployeeRow? row)
    {
        // A null row or a refused open returns early and skips the reload.
        if (row is null || !_entityUi.CanOpen(EmployeeUiProvider.Employee)) return;
        await _entityUi.OpenDetailAsync(new CytaVex.Modularity.EntityRef(EmployeeUiProvider.Employee, row.Dto.Id));
        // The list is reloaded after the detail view returns, so edits made there show in the
        // rows.
        await LoadAsync();
    }
}
