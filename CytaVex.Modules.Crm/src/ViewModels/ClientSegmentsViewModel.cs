/*
 * Drives a client segmentation screen: the filter controls are gathered into a SegmentFilterDto,
 * the segmentation service returns a total count and at most MaxResults rows, and those rows are
 * then narrowed locally by free text and paged. _allMembers holds the rows of the last search and
 * _filtered the text-matched subset; paging, the selection count, the header checkbox and bulk
 * actions all read _filtered. Saved segments and presets restore a filter through LoadFilter and
 * then search again, and bulk actions ask for confirmation, run on the selected ids and then
 * search again. IsBusy is shared by searches and bulk actions, so neither starts while the other
 * runs. The initial load fills the tag and drop-down lists before the first search.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Crm;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// Segmented mode of the clients screen : filters, live preview, paginated
/// results with bulk selection, saved segments (presets and views), export and the
/// action handed over to the campaign screen.
/// </summary>
public class ClientSegmentsViewModel : PagedListViewModelBase, IRoutableViewModel, IEnableLogger
{
    private readonly IClientBulkActionAppService _bulk;
    private readonly IEntityUi _entityUi;
    private readonly ICrmSegmentationAppService _segments;
    private readonly IClientSegmentService _savedSegments;
    private readonly ITagAppService _tags;
    private readonly IUserAppService _users;
    private readonly IGroupAppService _groups;
    private readonly IProfessionAppService _professions;
    private readonly IProjectAppService _projects;

    /// <summary>
    /// Maximum number of tag suggestions shown at a time, so the popup opens without any
    /// character typed while a humongous tag catalogue still renders instantly.
    /// </summary>
    private const int MaxTagResults = 50;

    /// <summary>
    /// How many members a search loads at once. Rows beyond the current page are loaded so
    /// the header checkbox selects the segment as a whole, not only the rows on the screen.
    /// The count covers the whole base, so a truncated search shows an explicit notice
    /// instead of pretending to be complete.
    /// </summary>
    private const int MaxResults = 500;
    /// <summary>
    /// Rows of the last search, at most MaxResults of them; each row's IsSelected change triggers
    /// RecountSelection.
    /// </summary>
    private List<SegmentMemberRow> _allMembers = [];
    /// <summary>
    /// Subset of _allMembers matching SearchText. It is the same list instance as _allMembers when
    /// the search box is blank. Selection only counts here, so a row that is ticked and then hidden
    /// by the search is neither counted nor sent to a bulk action.
    /// </summary>
    private List<SegmentMemberRow> _filtered = [];

    public ClientSegmentsViewModel(
        ICrmSegmentationAppService segments,
        IClientSegmentService savedSegments,
        ITagAppService tags,
        IUserAppService users,
        IGroupAppService groups,
        IProfessionAppService professions,
        IProjectAppService projects,
        IClientBulkActionAppService bulk,
        IEntityUi entityUi,
        IScreen? screen = null)
    {
        _bulk = bulk;
        _segments = segments;
        _savedSegments = savedSegments;
        _tags = tags;
        _users = users;
        _groups = groups;
        _professions = professions;
        _projects = projects;
        _entityUi = entityUi;
        // The screen argument is optional, so HostScreen can hold null when none is passed.
        HostScreen = screen!;

        RefreshCommand = ReactiveCommand.CreateFromTask(SearchAsync);

        // A preview row opens the client detail.
        OpenCommand = ReactiveCommand.CreateFromTask<SegmentMemberRow>(OpenAsync);

        // Export hands the rows shown to the CSV exporter.
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);

        ResetFiltersCommand = ReactiveCommand.CreateFromTask(ResetAndSearchAsync);
        ApplyPresetCommand = ReactiveCommand.CreateFromTask<object?>(ApplyPresetAsync);
        ApplySavedCommand = ReactiveCommand.CreateFromTask<SavedSegmentRow>(ApplySavedAsync);
        SaveSegmentCommand = ReactiveCommand.CreateFromTask(SaveSegmentAsync);
        DeleteSegmentCommand = ReactiveCommand.CreateFromTask<SavedSegmentRow>(DeleteSegmentAsync);

        AddTagCommand = ReactiveCommand.Create<TagFilterOption>(AddTag);
        RemoveTagCommand = ReactiveCommand.Create<TagFilterOption>(RemoveTag);

        // When no owner is picked, BulkOwner?.Id passes null to the assignment call.
        BulkAssignCommand = ReactiveCommand.CreateFromTask(() => RunBulkAsync("BulkActionAssign", ids => _bulk.AssignOwnerAsync(ids, BulkOwner?.Id)));
        // Both tag commands do nothing until a tag is picked. Only removal asks for confirmation
        // with the Warning nature.
        BulkTagCommand = ReactiveCommand.CreateFromTask(() => BulkTag is null
            ? Task.CompletedTask : RunBulkAsync("BulkActionAddTag", ids => _bulk.AddTagAsync(ids, BulkTag.Dto.Id)));
        BulkUntagCommand = ReactiveCommand.CreateFromTask(() => BulkTag is null
            ? Task.CompletedTask
            : RunBulkAsync("BulkActionRemoveTag", ids => _bulk.RemoveTagAsync(ids, BulkTag.Dto.Id), ConfirmationNature.Warning));
        BulkStatusCommand = ReactiveCommand.CreateFromTask(() => BulkStatus is { } status
            ? RunBulkAsync("BulkActionSetStage", ids => _bulk.SetStatusAsync(ids, status))
            : Task.CompletedTask);
        // The note is trimmed, and a null note becomes an empty string; without a due date the
        // command does nothing.
        BulkFollowUpCommand = ReactiveCommand.CreateFromTask(() => BulkFollowUpDate is { } due
            ? RunBulkAsync("BulkActionCreateFollowUps", ids => _bulk.CreateFollowUpAsync(ids, due, BulkFollowUpNote?.Trim() ?? string.Empty))
            : Task.CompletedTask);
        CreateCampaignCommand = ReactiveCommand.CreateFromTask(CreateCampaignAsync);

        // The header checkbox selects or clears every filtered row at once.
        this.WhenAnyValue(x => x.IsAllSelected).Skip(1).Subscribe(SetAllSelected);

        // Typing a first letter must show suggestions right away,
        // so every change recomputes the list.
        this.WhenAnyValue(x => x.TagSearchText).Subscribe(_ => ApplyTagSearch());

        // Editing the search filters the preview live. Typing is debounced so filtering
        // a large preview does not run once per keystroke.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(200))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplyFilter());

        // Called last, once every command and subscription exists.
        BeginLoading();
    }

    public IScreen HostScreen { get; }

    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    // ---- Filters ----

    /// <summary>All tag options, the current selection included.</summary>
    [Reactive] public ObservableCollection<TagFilterOption> Tags { get; set; } = new();

    /// <summary>The tags matching <see cref="TagSearchText"/>, the ones not yet selected.</summary>
    [Reactive] public ObservableCollection<TagFilterOption> TagResults { get; set; } = new();

    /// <summary>What the user types in the tag box.</summary>
    [Reactive] public string TagSearchText { get; set; } = string.Empty;

    /// <summary>Whether the tag suggestion popup is open.</summary>
    [Reactive] public bool IsTagPopupOpen { get; set; }

    /// <summary>The tags currently used as filters, kept in selection order.</summary>
    [Reactive] public ObservableCollection<TagFilterOption> SelectedTags { get; set; } = new();

    /// <summary>
    /// Computed properties like this one raise no change notification of their own; AddTag,
    /// RemoveTag, LoadFilter and ResetFilters raise it by hand.
    /// </summary>
    public bool HasSelectedTags => SelectedTags.Count > 0;

    public bool HasNoTagResults => TagResults.Count == 0;
    [Reactive] public ClientStatus? StatusFilter { get; set; }
    [Reactive] public ClientSource? SourceFilter { get; set; }
    [Reactive] public UserDto? AssignedTo { get; set; }
    [Reactive] public decimal? BudgetAtLeast { get; set; }
    [Reactive] public decimal? BudgetAtMost { get; set; }
    [Reactive] public DateTime? NotContactedSince { get; set; }
    [Reactive] public int? NotContactedForDays { get; set; }

    /// <summary>Free-text city filter.</summary>
    [Reactive] public string CityFilter { get; set; } = string.Empty;
    [Reactive] public GroupDto? GroupFilter { get; set; }
    [Reactive] public ProfessionDto? ProfessionFilter { get; set; }
    [Reactive] public PropertyKind? PreferredKindFilter { get; set; }
    [Reactive] public SelectItemDto? PreferredProjectFilter { get; set; }

    [Reactive] public List<UserDto> AssignableUsers { get; set; } = new();
    [Reactive] public List<GroupDto> Groups { get; set; } = new();
    [Reactive] public List<ProfessionDto> Professions { get; set; } = new();
    [Reactive] public List<SelectItemDto> Projects { get; set; } = new();
    /// <summary>
    /// Enum.GetValues returns one entry per name, so names sharing a value would appear twice;
    /// Distinct keeps each value once.
    /// </summary>
    public IEnumerable<ClientStatus> Statuses { get; } = Enum.GetValues<ClientStatus>().Distinct();
    public IEnumerable<ClientSource> Sources { get; } = Enum.GetValues<ClientSource>().Distinct();
    public IEnumerable<PropertyKind> PropertyKinds { get; } = Enum.GetValues<PropertyKind>();

    // ---- Saved segments ----

    [Reactive] public ObservableCollection<SavedSegmentRow> SavedSegments { get; set; } = new();
    /// <summary>
    /// Raised by hand in LoadSavedSegmentsAsync after the collection is replaced.
    /// </summary>
    public bool HasSavedSegments => SavedSegments.Count > 0;

    /// <summary>The segment whose filters are currently loaded, if any.</summary>
    [Reactive] public SavedSegmentRow? CurrentSegment { get; set; }
    public bool HasCurrentSegment => CurrentSegment is not null;
    /// <summary>
    /// Raised by hand in SetCurrentSegment, together with HasCurrentSegment.
    /// </summary>
    public string CurrentSegmentText => CurrentSegment is null ? string.Empty
        : string.Format(LanguageLocalizer.Instance["SegmentCurrentFormat"], CurrentSegment.Name);

    // ---- Live preview ----

    [Reactive] public ObservableCollection<SegmentMemberRow> Members { get; set; } = new();
    [Reactive] public bool HasMembers { get; set; }
    [Reactive] public bool IsBusy { get; set; }
    [Reactive] public bool HasSearched { get; set; }
    [Reactive] public int TotalCount { get; set; }
    [Reactive] public bool IsTruncated { get; set; }

    /// <summary>
    /// Only SearchAsync raises a change for this text, after TotalCount is set.
    /// </summary>
    public string ResultSummary => $"{TotalCount} {LanguageLocalizer.Instance["ClientsFound"]}";

    /// <summary>Free text that filters the loaded preview rows.</summary>
    [Reactive] public string SearchText { get; set; } = string.Empty;

    // ---- Selection and bulk action ----

    [Reactive] public bool IsAllSelected { get; set; }
    [Reactive] public int SelectedCount { get; set; }
    /// <summary>
    /// Both derived properties are refreshed by RecountSelection.
    /// </summary>
    public bool HasSelection => SelectedCount > 0;
    public string SelectedCountText => $"{SelectedCount} {LanguageLocalizer.Instance["SelectedClients"]}";

    [Reactive] public bool IsBulkPopupOpen { get; set; }
    [Reactive] public UserDto? BulkOwner { get; set; }
    [Reactive] public TagFilterOption? BulkTag { get; set; }
    [Reactive] public ClientStatus? BulkStatus { get; set; }
    /// <summary>
    /// Defaults to three days after the day the view model is created.
    /// </summary>
    [Reactive] public DateTime? BulkFollowUpDate { get; set; } = DateTime.Today.AddDays(3);
    [Reactive] public string BulkFollowUpNote { get; set; } = string.Empty;

    /// <summary>Summary of the last bulk action.</summary>
    [Reactive] public string? LastActionSummary { get; set; } = string.Empty;
    /// <summary>
    /// RunBulkAsync raises this by hand after it sets a new summary.
    /// </summary>
    public bool HasLastAction => !string.IsNullOrEmpty(LastActionSummary);

    // ---- Commands ----

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<SegmentMemberRow, Unit> OpenCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
    public ReactiveCommand<object?, Unit> ApplyPresetCommand { get; }
    public ReactiveCommand<SavedSegmentRow, Unit> ApplySavedCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveSegmentCommand { get; }
    public ReactiveCommand<SavedSegmentRow, Unit> DeleteSegmentCommand { get; }
    public ReactiveCommand<TagFilterOption, Unit> AddTagCommand { get; }
    public ReactiveCommand<TagFilterOption, Unit> RemoveTagCommand { get; }
    public ReactiveCommand<Unit, Unit> BulkAssignCommand { get; }
    public ReactiveCommand<Unit, Unit> BulkTagCommand { get; }
    public ReactiveCommand<Unit, Unit> BulkUntagCommand { get; }
    public ReactiveCommand<Unit, Unit> BulkStatusCommand { get; }
    public ReactiveCommand<Unit, Unit> BulkFollowUpCommand { get; }
    public ReactiveCommand<Unit, Unit> CreateCampaignCommand { get; }

    protected override async Task OnLoadAsync()
    {
        try
        {
            // Tags must be in place before any segment is restored, because LoadFilter ticks tags
            // by matching their ids against this list.
            var tags = await _tags.GetAllTagDto();
            Tags = new ObservableCollection<TagFilterOption>(tags.Select(t => new TagFilterOption(t)));
            ApplyTagSearch();

            // Loaded before the first search and the saved segments, so a criterion
            // restored from a segment can show up highlighted in its drop-down list.
            AssignableUsers = await _users.GetAllUsers();
            Groups = await _groups.GetAllGroupDto();
            Professions = await _professions.GetAllProfessionDto();
            Projects = await _projects.GetShortProjectListAsync();
            await LoadSavedSegmentsAsync();
        }
        catch (Exception ex)
        {
            // A failed lookup only shows its message; the first search below still runs, with
            // whatever lists did load.
            DisplayError(ex.Message);
        }

        await SearchAsync();
    }

    private void ApplyTagSearch()
    {
        // A blank box lists the first MaxTagResults unselected tags. Otherwise the match is a
        // case-insensitive substring in the current culture, so "par" matches "Paris".
        var search = TagSearchText?.Trim() ?? string.Empty;
        // Selected tags are left out, so a chosen tag cannot be offered again until it is removed.
        var candidates = Tags.Where(t => !t.IsSelected);
        if (search.Length > 0)
        {
            candidates = candidates.Where(t => t.Name.Contains(search, StringComparison.CurrentCultureIgnoreCase));
        }

        TagResults = new ObservableCollection<TagFilterOption>(candidates.Take(MaxTagResults));
        // TagResults is replaced rather than edited, so the computed HasNoTagResults has to be
        // raised here.
        this.RaisePropertyChanged(nameof(HasNoTagResults));
    }

    private void AddTag(TagFilterOption? tag)
    {
        // Rejecting an already selected tag keeps SelectedTags free of duplicates.
        if (tag is null || tag.IsSelected)
        {
            return;
        }

        tag.IsSelected = true;
        SelectedTags.Add(tag);
        // Setting the text only refreshes the list through the subscription when it changes. The
        // explicit call below also covers an already empty box, so the new tag leaves the
        // suggestions either way.
        TagSearchText = string.Empty;
        ApplyTagSearch();
        this.RaisePropertyChanged(nameof(HasSelectedTags));
    }

    private void RemoveTag(TagFilterOption? tag)
    {
        if (tag is null)
        {
            return;
        }

        tag.IsSelected = false;
        // Removing a tag that is not in the list just returns false, so a repeated removal is
        // harmless.
        SelectedTags.Remove(tag);
        ApplyTagSearch();
        this.RaisePropertyChanged(nameof(HasSelectedTags));
    }

    /// <summary>
    /// Snapshots the screen, which is the same filter the saved segments persist.
    /// </summary>
    private SegmentFilterDto BuildFilter() => new()
    {
        TagIds = Tags.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToList(),
        Status = StatusFilter,
        Source = SourceFilter,
        AssignedToUserId = AssignedTo?.Id,
        BudgetAtLeast = BudgetAtLeast,
        BudgetAtMost = BudgetAtMost,
        NotContactedSince = NotContactedSince,
        NotContactedForDays = NotContactedForDays,
        City = string.IsNullOrWhiteSpace(CityFilter) ? null : CityFilter.Trim(),
        GroupId = GroupFilter?.Id,
        ProfessionId = ProfessionFilter?.Id,
        PreferredPropertyKind = PreferredKindFilter,
        PreferredProjectId = PreferredProjectFilter?.Id
    };

    /// <summary>
    /// Restores the full criteria of a segment, so a view or a saved segment that defines
    /// every part of it leaves no leftover filter.
    /// </summary>
    private void LoadFilter(SegmentFilterDto filter)
    {
        // Clearing everything first means a criterion absent from the stored filter ends up empty
        // rather than keeping the previous value.
        ResetFilters();

        // Only ids found in the loaded tag list are restored; an unknown id is dropped silently.
        foreach (var tag in Tags.Where(t => filter.TagIds.Contains(t.Dto.Id)))
        {
            tag.IsSelected = true;
            SelectedTags.Add(tag);
        }
        ApplyTagSearch();
        this.RaisePropertyChanged(nameof(HasSelectedTags));

        StatusFilter = filter.Status;
        SourceFilter = filter.Source;
        // Drop-downs are matched by id against lists filled in OnLoadAsync. When an id is not
        // found, the drop-down stays null and the next BuildFilter omits that criterion.
        AssignedTo = AssignableUsers.FirstOrDefault(u => u.Id == filter.AssignedToUserId);
        BudgetAtLeast = filter.BudgetAtLeast;
        BudgetAtMost = filter.BudgetAtMost;
        NotContactedSince = filter.NotContactedSince;
        NotContactedForDays = filter.NotContactedForDays;
        CityFilter = filter.City ?? string.Empty;
        GroupFilter = Groups.FirstOrDefault(g => g.Id == filter.GroupId);
        ProfessionFilter = Professions.FirstOrDefault(p => p.Id == filter.ProfessionId);
        PreferredKindFilter = filter.PreferredPropertyKind;
        PreferredProjectFilter = Projects.FirstOrDefault(p => p.Id == filter.PreferredProjectId);
    }

    private async Task SearchAsync()
    {
        // A search requested while another search or a bulk action runs is dropped, not queued.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            var filter = BuildFilter();

            // The count covers every match, while the query returns at most MaxResults rows. With
            // 1,200 matches and 500 rows returned, IsTruncated becomes true.
            TotalCount = await _segments.CountAsync(filter);
            var rows = await _segments.QueryAsync(filter, MaxResults);
            IsTruncated = TotalCount > rows.Count;
            _allMembers = rows.ConvertAll(m =>
            {
                var row = new SegmentMemberRow(m);
                // Skip(1) ignores the current value, so only later ticks recount the selection.
                row.WhenAnyValue(r => r.IsSelected).Skip(1).Subscribe(_ => RecountSelection());
                return row;
            });

            // The header checkbox starts unticked for each new result.
            IsAllSelected = false;
            HasSearched = true;
            ApplyFilter();
            this.RaisePropertyChanged(nameof(ResultSummary));
        }
        catch (Exception ex)
        {
            // On failure the previous rows stay on screen, and IsBusy is still cleared by the
            // finally block.
            DisplayError(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Repaints the current page when the user moves to another one.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        // Paging works on rows already in memory, so no service call is needed.
        ApplyFilter();
        return Task.CompletedTask;
    }

    private void ApplyFilter()
    {
        var search = SearchText?.Trim() ?? string.Empty;
        // Name, phone and email are each matched as case-insensitive substrings, and a blank
        // search keeps every row.
        _filtered = search.Length == 0
            ? _allMembers
            : _allMembers.Where(m => Contains(m.FullName, search)
                || Contains(m.Phone, search)
                || Contains(m.Email, search)).ToList();

        // Tightening the search can leave the current page empty while results remain.
        if (CurrentPage > 1 && PageSkipCount >= _filtered.Count)
        {
            CurrentPage = 1;
        }

        var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        Members = new ObservableCollection<SegmentMemberRow>(page);
        // HasMembers reflects the whole filtered list, not just the current page.
        HasMembers = _filtered.Count > 0;
        UpdatePagingTotals(_filtered.Count, page.Count);
        // Called after Members is replaced, so the count follows the new _filtered.
        RecountSelection();
    }

    private void RecountSelection()
    {
        // Rows from every page of _filtered are counted, so the count matches what a bulk action
        // will receive.
        SelectedCount = _filtered.Count(m => m.IsSelected);
        this.RaisePropertyChanged(nameof(HasSelection));
        this.RaisePropertyChanged(nameof(SelectedCountText));
    }

    /// <summary>
    /// Applies the header checkbox to the clients matching the filter, not to the row
    /// subset that happens to be drawn : a segment is meant to be acted on whole.
    /// </summary>
    private void SetAllSelected(bool selected)
    {
        foreach (var row in _filtered)
        {
            // Each assignment fires the row's own subscription, which already recounts; the final
            // recount keeps the total correct even when no row changes.
            row.IsSelected = selected;
        }
        RecountSelection();
    }

    private async Task CreateCampaignAsync()
    {
        // Hands over a fresh snapshot of the filter and the loaded segment's DTO, which is null
        // when no segment is loaded, so the campaign screen sees the same criteria.
        var context = new CampaignEditorContext(null, BuildFilter(), CurrentSegment?.Dto);
        var viewModel = (AddEditCampaignViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditCampaignViewModel), context);
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCampaignViewModel>(viewModel);
    }

    /// <summary>
    /// Asks for the confirmation of a bulk action before running it.
    /// </summary>
    protected virtual Task<bool> AskBeforeRunningAsync(string question, ConfirmationNature nature)
        => ConfirmedAction.AskAsync(question, LanguageLocalizer.Instance["Confirm"], nature);

    /// <summary>
    /// Runs a bulk action over the selected filtered rows only, after confirming it.
    /// The preview is then reloaded so the filter reflects it, and the outcome is summarised.
    /// </summary>
    private async Task RunBulkAsync(string actionKey, Func<IReadOnlyList<Guid>, Task<BulkActionResultDto>> action, ConfirmationNature nature = ConfirmationNature.None)
    {
        // Only ticked rows that still match the search box are sent. With 30 ticked rows of which
        // 10 are hidden by the search, 20 ids go out.
        var ids = _filtered.Where(m => m.IsSelected).Select(m => m.Dto.ClientId).ToList();
        // Returns before any question is asked, so an empty selection or a busy screen gives no
        // prompt.
        if (ids.Count == 0 || IsBusy)
        {
            return;
        }

        var loc = LanguageLocalizer.Instance;
        var question = loc[actionKey] + " : " + Plural.Sentence(
            ids.Count, "SegmentBulkConfirmOne", "SegmentBulkConfirmMany");
        if (!await AskBeforeRunningAsync(question, nature))
        {
            return;
        }

        IsBusy = true;
        try
        {
            var result = await action(ids);
            // The changed count is always shown, even when it is zero; the other parts appear only
            // when non-zero. For example, 12 changed, 3 unchanged and 1 failed gives three parts
            // joined by " · ".
            var parts = new List<string> { $"{result.Changed} {loc["BulkChanged"]}" };
            if (result.Unchanged > 0)
            {
                parts.Add($"{result.Unchanged} {loc["BulkUnchanged"]}");
            }
            if (result.Failed.Count > 0)
            {
                parts.Add($"{result.Failed.Count} {loc["BulkFailed"]}");
            }

            LastActionSummary = string.Join(" · ", parts);
            this.RaisePropertyChanged(nameof(HasLastAction));
            // The popup closes only on success, so after an error the choices stay available for
            // another try.
            IsBulkPopupOpen = false;
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
            // An error skips the reload below, so the preview and the selection stay as they were.
            return;
        }
        finally
        {
            // IsBusy is cleared before the reload because SearchAsync returns at once while it is
            // set.
            IsBusy = false;
        }

        // The reload rebuilds the rows, which drops the current selection and shows clients that
        // no longer match.
        await SearchAsync();
    }

    private static bool Contains(string value, string search)
        => !string.IsNullOrEmpty(value) && value.Contains(search, StringComparison.CurrentCultureIgnoreCase);

    private async Task ResetAndSearchAsync()
    {
        await ResetAsync();
        await SearchAsync();
    }

    private async Task ResetAsync()
    {
        // Unlike LoadFilter, this also clears the loaded segment, the search text and the results,
        // so the next search starts from an empty screen.
        ResetFilters();
        SetCurrentSegment(null);
        SearchText = string.Empty;
        _allMembers = [];
        Members = new ObservableCollection<SegmentMemberRow>();
        HasMembers = false;
        HasSearched = false;
        TotalCount = 0;
        IsTruncated = false;
        await Task.CompletedTask;
    }

    private void ResetFilters()
    {
        foreach (var tag in Tags)
        {
            tag.IsSelected = false;
        }
        // A new collection replaces the old one, so the tag chips bound to it are cleared in a
        // single change.
        SelectedTags = new ObservableCollection<TagFilterOption>();
        TagSearchText = string.Empty;
        // Called explicitly because the tags just unticked must reappear as suggestions even when
        // the search text was already empty and raised no change.
        ApplyTagSearch();
        this.RaisePropertyChanged(nameof(HasSelectedTags));
        StatusFilter = null;
        SourceFilter = null;
        AssignedTo = null;
        BudgetAtLeast = null;
        BudgetAtMost = null;
        NotContactedSince = null;
        NotContactedForDays = null;
        CityFilter = string.Empty;
        GroupFilter = null;
        ProfessionFilter = null;
        PreferredKindFilter = null;
        PreferredProjectFilter = null;
    }

    private async Task ApplyPresetAsync(object? preset)
    {
        // The preset is compared through its string form with each segment's PresetKey; an
        // unmatched key does nothing.
        var key = preset?.ToString();
        var row = SavedSegments.FirstOrDefault(s => s.Dto.PresetKey == key);
        if (row is null)
        {
            return;
        }

        await ApplySavedAsync(row);
    }

    private async Task ApplySavedAsync(SavedSegmentRow row)
    {
        if (row is null)
        {
            return;
        }

        // The filter is restored and the segment marked current before searching, so the search
        // runs with the segment's criteria.
        LoadFilter(row.Dto.Filter);
        SetCurrentSegment(row);
        await SearchAsync();
    }

    private void SetCurrentSegment(SavedSegmentRow? row)
    {
        foreach (var segment in SavedSegments)
        {
            // Matched by reference, so the row passed in must come from the current SavedSegments
            // collection.
            segment.IsCurrent = ReferenceEquals(segment, row);
        }
        CurrentSegment = row;
        this.RaisePropertyChanged(nameof(HasCurrentSegment));
        this.RaisePropertyChanged(nameof(CurrentSegmentText));
    }

    private async Task LoadSavedSegmentsAsync(Guid? current = null)
    {
        // New row objects are created on each load, so the current segment is found again by id
        // rather than by reference.
        var rows = (await _savedSegments.GetAllAsync()).Select(s => new SavedSegmentRow(s)).ToList();
        SavedSegments = new ObservableCollection<SavedSegmentRow>(rows);
        this.RaisePropertyChanged(nameof(HasSavedSegments));

        // An explicit id wins over the current one. After a save, the saved segment becomes
        // current; with no match, nothing is current.
        var selected = rows.FirstOrDefault(r => r.Dto.Id == (current ?? CurrentSegment?.Dto.Id));
        SetCurrentSegment(selected);
    }

    private async Task SaveSegmentAsync()
    {
        var viewModel = (SaveSegmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(SaveSegmentViewModel),
            new SaveSegmentContext(BuildFilter(), CurrentSegment?.Dto));
        var result = await SlidingContentService.Instance.OpenSlidingContentAsync<SaveSegmentViewModel>(viewModel);
        // A closed dialog, or one that did not save, leaves the list untouched.
        if (result?.Saved is null)
        {
            return;
        }

        await LoadSavedSegmentsAsync(result.Saved.Id);
    }

    private async Task DeleteSegmentAsync(SavedSegmentRow? row)
    {
        // Nothing happens without a classic desktop lifetime, because the dialog needs the main
        // window as its owner.
        if (row is null || Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        var confirmation = new ConfirmationViewModel(
            async () =>
            {
                try
                {
                    await _savedSegments.DeleteAsync(row.Dto.Id);
                    // Cleared first so that the reload below cannot select the deleted segment
                    // again by its id.
                    if (CurrentSegment?.Dto.Id == row.Dto.Id)
                    {
                        CurrentSegment = null;
                    }
                    await LoadSavedSegmentsAsync();
                }
                catch (Exception ex)
                {
                    // The exception message is used as a localization key here, unlike the other
                    // handlers, which show it as is.
                    DisplayError(LanguageLocalizer.Instance[ex.Message]);
                }
            },
            string.Format(LanguageLocalizer.Instance["SegmentDeleteConfirmFormat"], row.Name),
            ConfirmationNature.Warning,
            null,
            () => Task.CompletedTask);

        var dialog = new ConfirmationWindow { DataContext = confirmation };
        await dialog.ShowDialog(lifetime.MainWindow);
    }

    private async Task ExportAsync()
    {
        // Only the rows of the current page, held in Members, are written; with no rows on the
        // page, nothing is exported.
        if (Members.Count == 0)
        {
            return;
        }

        // Each row gives five values in the order of the headers: name, phone, email, status and
        // last interaction.
        await CsvExporter.ExportAsync(
            "client-segment",
            ["Client", "Phone", "Email", "Status", "LastContact"],
            Members.Select(m => (IReadOnlyList<object?>)new object?[]
            {
                m.FullName, m.Phone, m.Email, m.Dto.Status, m.Dto.LastInteractionAt
            }).ToList());
    }

    private async Task OpenAsync(SegmentMemberRow row)
    {
        // Nothing happens when the entity UI reports that clients cannot be opened.
        if (row is null || !_entityUi.CanOpen("client"))
        {
            return;
        }

        try
        {
            // Opens by client id, not by the row object.
            await _entityUi.OpenDetailAsync(new EntityRef("client", row.Dto.ClientId));
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

}
