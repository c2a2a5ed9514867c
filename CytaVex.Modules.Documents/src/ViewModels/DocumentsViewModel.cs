using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Files.Dtos;
using CytaVex.Formatting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>
/// Module-wide document library: one row per <see cref="File"/> across every module.
/// </summary>
/// <remarks>
/// The heavy lifting lives on the server (<see cref="IFilesService.GetPagedDocumentsAsync"/>):
/// the grid here binds to an already narrowed page and asks for a new one on every change.
/// Filtering resets to page one, because the page the user was on may no longer exist under
/// the new filter.
/// </remarks>
public class DocumentsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IFilesService _filesService;

    // Incremented by every load; a response whose number is no longer current is dropped.
    private int _loadVersion;

    public string UrlPathSegment { get; }
    public IScreen HostScreen { get; }

    public DocumentsViewModel(IFilesService filesService, IScreen hostScreen)
    {
        _filesService = filesService;
        HostScreen = hostScreen;

        // The grid binds straight to these server-narrowed collections, so they start out empty
        // rather than null until the first load lands.
        Documents = [];
        SearchText = "";
        ModuleFilters = [];
        TypeFilters = [];
        TotalSizeDisplay = "—";
        HiddenNotice = string.Empty;

        // Start the grid at the first page; BeginLoading is at the bottom of the constructor.
        CurrentPage = 1;

        // Any filter change reloads from page one: the deep-scroll position the user was at may
        // not exist under the new filter, and the server derived these dropdowns from the rows it
        // matched, so they need to be recomputed too.
        this.WhenAnyValue(x => x.SearchText, x => x.SelectedModuleFilter, x => x.SelectedTypeFilter)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            // A load rebuilds the filter lists, whose boxes drop and take back the same option:
            // only a real change reloads, else the rows are drawn again and again.
            .DistinctUntilChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(filters =>
            {
                // The Skip(1) drops the initial value emitted on subscription, so the
                // constructor's own assignments do not trigger a second load; the 250 ms throttle
                // means a burst of keystrokes or dropdown changes produces one reload after typing
                // pauses.
                CurrentPage = 1;
                RaiseFilterState();
                // Fire-and-forget: LoadAsync catches its own load failures and shows them through
                // DisplayLoadError, so nothing is awaited here.
                _ = LoadAsync();
            });

        ApplyFiltersCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            // Same reset as the throttled subscription, but awaited and immediate, so the command
            // completes only when the new page has landed.
            CurrentPage = 1;
            RaiseFilterState();
            await LoadAsync();
        });

        // Clearing a criterion (rather than the free text) resets it to "All", which is the same
        // as never having set it: the chip goes away and the server query drops that term.
        ResetFiltersCommand = ReactiveCommand.Create(() =>
        {
            // FirstOrDefault is the "All" option whenever the lists have been built; before the
            // first load they are empty and this sets null, which is also read as no filter.
            SelectedModuleFilter = ModuleFilters.FirstOrDefault();
            SelectedTypeFilter = TypeFilters.FirstOrDefault();
        });
        ClearModuleFilterCommand = ReactiveCommand.Create(() => { SelectedModuleFilter = ModuleFilters.FirstOrDefault(); });
        ClearTypeFilterCommand = ReactiveCommand.Create(() => { SelectedTypeFilter = TypeFilters.FirstOrDefault(); });

        Columns = DeclareColumns();

        // Loads the first page.
        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        await LoadAsync();
        // Runs after the page load so the stranded count is fetched only once the grid has its
        // data; a failure here falls back to zero and does not affect the list.
        await RefreshStrandedAsync();
    }

    /// <summary>The number of stranded documents. Zero hides the banner.</summary>
    [Reactive] public int StrandedCount { get; set; }

    /// <summary>True when at least one file is in the state the banner explains and fixes.</summary>
    public bool HasStranded => StrandedCount > 0;

    async Task RefreshStrandedAsync()
    {
        try
        {
            StrandedCount = await _filesService.CountStrandedDocumentsAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Counting the stranded documents");
            // A count you cannot trust is worse than no banner: zero is the safe reading, because
            // it can only ever hide the prompt, never show a false "N files are on another machine".
            StrandedCount = 0;
        }

        // HasStranded and StrandedText are computed from StrandedCount and have no change
        // notification of their own, so they are raised explicitly.
        this.RaisePropertyChanged(nameof(HasStranded));
        this.RaisePropertyChanged(nameof(StrandedText));
    }

    /// <summary>The banner sentence, in its singular or plural form.</summary>
    public string StrandedText =>
        CytaVex.Apps.MVVM.Services.Data.Plural.Sentence(StrandedCount, "DocumentsStrandedOne", "DocumentsStrandedMany");

    /// <summary>Opens the repatriation panel (see <see cref="RepatriateFilesViewModel"/>).</summary>
    public ReactiveCommand<Unit, Unit> OpenRepatriationCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // Resolved through the service provider so the panel gets its own dependencies injected.
        var viewModel = (RepatriateFilesViewModel)ApplicationServiceProvider.CreateInstance(typeof(RepatriateFilesViewModel));

        await SlidingContentService.Instance.OpenSlidingContentAsync<RepatriateFilesViewModel>(viewModel);

        // Whatever they did in there, the banner reflects it right away.
        await RefreshStrandedAsync();
    });

    // Each gate checks the permission its command enforces server-side, so the button is
    // never shown for an operation the user could not perform.
    public bool CanUpload => PermissionConverter.CheckPermission("Permissions.Documents.Documents.Create");
    public bool CanEdit => PermissionConverter.CheckPermission("Permissions.Documents.Documents.Update");
    public bool CanDelete => PermissionConverter.CheckPermission("Permissions.Documents.Documents.Delete");

    /// <summary>
    /// The "All" option carries a null Value, so a null Value means no filter is applied on that
    /// axis.
    /// </summary>
    public bool HasModuleFilter => SelectedModuleFilter?.Value != null;
    public bool HasTypeFilter => SelectedTypeFilter?.Value != null;

    public string ModuleFilterLabel => LanguageLocalizer.Instance[SelectedModuleFilter?.Label ?? ""];

    public string TypeFilterLabel => LanguageLocalizer.Instance[SelectedTypeFilter?.Label ?? ""];

    /// <summary>
    /// Free-text search is not counted; only the module and type dropdowns make chips.
    /// </summary>
    public int ActiveFilterCount => (HasModuleFilter ? 1 : 0) + (HasTypeFilter ? 1 : 0);

    public bool HasActiveFilters => ActiveFilterCount > 0;

    /// <summary>
    /// These properties are derived from the selected filters and have no change notification of
    /// their own, so both filter paths raise them together.
    /// </summary>
    private void RaiseFilterState()
    {
        foreach (var p in new[] { nameof(ActiveFilterCount), nameof(HasActiveFilters),
                                  nameof(HasModuleFilter), nameof(HasTypeFilter),
                                  nameof(ModuleFilterLabel), nameof(TypeFilterLabel) })
            this.RaisePropertyChanged(p);
    }

    public ReactiveCommand<Unit, Unit> ApplyFiltersCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearModuleFilterCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearTypeFilterCommand { get; }

    protected override Task LoadPageAsync() => LoadAsync();

    [Reactive]
    public ObservableCollection<DocumentRow> Documents { get; set; }

    [Reactive]
    public string SearchText { get; set; }

    // The filter dropdown options are rebuilt from the keys the server returns with each page.
    [Reactive]
    public ObservableCollection<DocumentFilterOption> ModuleFilters { get; set; }

    [Reactive]
    public DocumentFilterOption SelectedModuleFilter { get; set; }

    [Reactive]
    public ObservableCollection<DocumentFilterOption> TypeFilters { get; set; }

    [Reactive]
    public DocumentFilterOption SelectedTypeFilter { get; set; }

    /// <summary>Visible documents (the store head count).</summary>
    [Reactive]
    public int TotalCount { get; set; }

    /// <summary>Total visible size, formatted for display.</summary>
    [Reactive]
    public string TotalSizeDisplay { get; set; }

    /// <summary>Distinct calendar months with visible documents.</summary>
    [Reactive]
    public int MonthCount { get; set; }

    /// <summary>Footer notice about hidden documents; empty when none.</summary>
    [Reactive]
    public string HiddenNotice { get; set; }

    /// <summary>The grid's columns and their visibility defaults.</summary>
    private static ListColumnSet DeclareColumns() => new("Documents", "Date", true, [
        new("DocumentName", "DocumentName", true, true, true),
        new("Module", "Module", true, false, true),
        new("Owner", "Owner", true, false, false),
        new("Type", "Type", true, false, true),
        new("Format", "Format", true, false, true),
        new("FileSize", "FileSize", true, false, true),
        new("Date", "Date", true, false, true),
        new("ExpiryDate", "ExpiryDate", true, false, true),
    ]);

    /// <summary>Opens the add form for a new document, then reloads when it was saved.</summary>
    public ReactiveCommand<Unit, Unit> UploadCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        var viewModel = new AddEditDocumentViewModel();
        // A null result means the form was closed without saving, so no reload is done.
        if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditDocumentViewModel>(viewModel) is null)
            return;

        await LoadAsync();
    });

    /// <summary>
    /// Opens the metadata editor pre-filled with the document's existing details, then reloads when it was saved.
    /// </summary>
    public ReactiveCommand<DocumentRow, Unit> EditCommand => ReactiveCommand.CreateFromTask(async (DocumentRow row) =>
    {
        // Read apart from this page's own context, as the form saves it: a copy left tracked here
        // would keep its old row version and make a later edit or delete of it fail.
        var file = await ApplicationServiceProvider.CreatePerCallService<IFilesService>().GetFile(row.Dto.Id);
        // The file may have been deleted since the page loaded; nothing is opened in that case.
        if (file is null)
            return;

        var viewModel = new AddEditDocumentViewModel(file);

        if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditDocumentViewModel>(viewModel) is null)
            return;

        await LoadAsync();
    });

    /// <summary>
    /// Deletes the file after a confirmation, then reloads. Confirmation is a modal window shown via
    /// <see cref="ConfirmationWindow.ShowDialog"/> over the main window.
    /// </summary>
    public ReactiveCommand<DocumentRow, Unit> DeleteCommand => ReactiveCommand.CreateFromTask(async (DocumentRow row) =>
    {
        var confirmationViewModel = new ConfirmationViewModel(async () =>
        {
            // The reload runs only after the user confirms; cancelling goes through the no-op
            // callback and leaves the list as it is.
            await _filesService.DeleteFile(row.Dto.Id);
            await LoadAsync();
        }, LanguageLocalizer.Instance["AreYouSureYouWantToDelete"], ConfirmationNature.NotImportant, null, () => Task.CompletedTask, null);

        // The confirmation needs a main window to own the modal dialog, so outside a classic
        // desktop lifetime the delete is skipped without asking.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var confirmationWindow = new ConfirmationWindow { DataContext = confirmationViewModel };
        await confirmationWindow.ShowDialog(desktop.MainWindow!);
    });

    /// <summary>Opens the document preview in the sliding panel.</summary>
    public ReactiveCommand<DocumentRow, Unit> PreviewCommand => ReactiveCommand.CreateFromTask(async (DocumentRow row) =>
    {
        var viewModel = (DocumentPreviewViewModel)ApplicationServiceProvider.CreateInstance(typeof(DocumentPreviewViewModel), row.Dto.Id);
        await SlidingContentService.Instance.OpenSlidingContentAsync<DocumentPreviewViewModel>(viewModel);
    });

    /// <summary>Opens the stored file through the file service.</summary>
    public ReactiveCommand<DocumentRow, Unit> OpenCommand => ReactiveCommand.CreateFromTask(async (DocumentRow row) =>
    {
        await _filesService.OpenFileById(row.Dto.Id);
    });

    async Task LoadAsync()
    {
        var version = ++_loadVersion;
        ClearLoadError();

        PagedDocumentsDto page;
        try
        {
            page = await _filesService.GetPagedDocumentsAsync(new PagedDocumentsRequestDto
            {
                Search = SearchText,
                ModuleKey = SelectedModuleFilter?.Value,
                DocumentType = SelectedTypeFilter?.Value,
                SortKey = CurrentSort?.Key,
                SortDescending = CurrentSort?.IsDescending ?? false,
                SkipCount = PageSkipCount,
                MaxResultCount = PageSize
            });
        }
        catch (Exception ex)
        {
            AppLog.ForContext<DocumentsViewModel>().Error(ex, "Failed to load documents");
            // An empty page stands in for the failed result so the totals, filter lists and grid
            // below are still reset rather than left showing the previous query's rows.
            page = new PagedDocumentsDto();
            // The exception message is used as a localization key; an unknown key goes to the
            // localizer as it stands.
            if (version == _loadVersion)
                DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }

        // A newer load has started since this one was sent; its result takes precedence.
        if (version != _loadVersion)
            return;

        TotalCount = page.StoreCount;
        TotalSizeDisplay = FileSize.Format(page.StoreSize);
        MonthCount = page.MonthCount;
        // Zero gives an empty string, which the footer treats as no notice; exactly one picks the
        // singular key, any other count the plural one, with the count substituted as {0}.
        HiddenNotice = page.HiddenCount == 0
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance[page.HiddenCount == 1 ? "DocumentsHiddenOneNotice" : "DocumentsHiddenNotice"], page.HiddenCount);

        BuildFilterOptions(page);

        // A new collection is assigned instead of clearing and refilling, so the grid receives one
        // property change per load rather than one per row.
        Documents = new ObservableCollection<DocumentRow>(
            page.Items.Select(dto => new DocumentRow { Dto = dto }));

        // Takes the server's filtered total, not StoreCount, so the pager counts only the rows
        // that match the current filter.
        UpdatePagingTotals(page.TotalCount, page.Items.Count);

        // Permissions may change between loads, so the button gates are re-evaluated after each
        // one.
        foreach (var p in new[] { nameof(CanUpload), nameof(CanEdit), nameof(CanDelete) })
            this.RaisePropertyChanged(p);
    }

    /// <summary>
    /// Rebuilds the "All" + distinct module/type lists from the page the server returned,
    /// re-selecting what the user had picked when that value is still present (it may be
    /// absent under a new filter, in which case the filter falls back to "All").
    /// </summary>
    private void BuildFilterOptions(PagedDocumentsDto page)
    {
        // Captured before ModuleFilters is replaced, because the old selected option object will
        // not be in the new collection and only its Value can be matched.
        var selectedModule = SelectedModuleFilter?.Value;
        var selectedType = SelectedTypeFilter?.Value;

        var moduleOptions = new ObservableCollection<DocumentFilterOption> { new(null, "All") };
        foreach (var module in page.ModuleKeys)
            moduleOptions.Add(new DocumentFilterOption(module, module));

        ModuleFilters = moduleOptions;
        // Selecting an option from the rebuilt list changes SelectedModuleFilter, which the filter
        // subscription observes; when the previous value is gone this falls back to "All" (index
        // 0, always present) and the query that follows drops that term.
        SelectedModuleFilter = moduleOptions.FirstOrDefault(o => o.Value == selectedModule) ?? moduleOptions[0];

        var typeOptions = new ObservableCollection<DocumentFilterOption> { new(null, "All") };
        foreach (var type in page.DocumentTypes)
            typeOptions.Add(new DocumentFilterOption(type, type));

        TypeFilters = typeOptions;
        SelectedTypeFilter = typeOptions.FirstOrDefault(o => o.Value == selectedType) ?? typeOptions[0];
    }
}

/// <summary>One repatriatable file in the list of the panel opened by <see cref="DocumentsViewModel.OpenRepatriationCommand"/>.</summary>
public sealed class StrandedFileRow
{
    public required StrandedFileDto Dto { get; init; }

    public Guid Id => Dto.Id;
    public string Name => Dto.Name;
    public string SizeText => FileSize.Format(Dto.Length);
    public string DateText => FrenchTypography.ShortDate(Dto.CreationTime);
    /// <summary>
    /// Module is nullable; an absent module shows as a dash rather than an empty cell.
    /// </summary>
    public string ModuleText => Dto.Module?.ToString() ?? "—";

    /// <summary>The row's path; "—" when it is not known.</summary>
    public string PathText => string.IsNullOrWhiteSpace(Dto.Path) ? "—" : Dto.Path;

    /// <summary>Whether the file's copy is on this machine.</summary>
    public bool IsOnThisMachine => Dto.IsOnThisMachine;

    /// <summary>
    /// The liveness column: when the copy was lost, or whether it is on this machine,
    /// on the machine of the user who deposited it, or on some other machine.
    /// </summary>
    public string HolderText => Dto.LostAt is { } lost
        ? string.Format(LanguageLocalizer.Instance["FileLostOnFormat"], FrenchTypography.ShortDate(lost))
        : Dto.IsOnThisMachine
            ? LanguageLocalizer.Instance["FileOnThisMachine"]
            : !string.IsNullOrWhiteSpace(Dto.DepositedBy)
                ? string.Format(LanguageLocalizer.Instance["FileOnMachineOfFormat"], Dto.DepositedBy)
                : LanguageLocalizer.Instance["FileOnAnotherMachine"];
}
