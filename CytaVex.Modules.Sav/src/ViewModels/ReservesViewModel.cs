/*
 * Drives a paged, filterable list of reserves. A change to any of the four filters, once input has
 * paused for 150 ms, resets to page 1 and calls LoadAsync. LoadAsync fetches the whole filtered
 * list into _all, builds a summary from unfiltered counts, and has Slice wrap the current page's
 * DTOs in new ReserveRow items. Page moves are served from _all without another fetch. Row actions
 * either toggle inline close/reject state on a ReserveRow, call a service directly, or open a
 * sliding page, and most of them reload the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Helpers;
using CytaVex.Sav;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Sav.ViewModels;

/// <summary>
/// Liste paginee des reserves (Service apres-vente). Consomme
/// <see cref="IReserveAppService"/> ; etats du domaine : Open, Assigned, Resolved, Rejected.
/// </summary>
public class ReservesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IReserveAppService _reserves;
    private readonly IReserveRejectionLetterService _letters;
    private readonly IInterventionOrderService _orders;
    private readonly IFilesService _files;

    /// <summary>
    /// Full result of the last successful fetch for the current filters. Slice pages over it in
    /// memory, and it starts as an empty list so Slice works before the first load.
    /// </summary>
    private List<ReserveDto> _all = new();

    public ReservesViewModel(IReserveAppService reserves, IReserveRejectionLetterService letters,
        IInterventionOrderService orders, IFilesService files, IScreen? screen = null)
    {
        _reserves = reserves;
        _letters = letters;
        _orders = orders;
        _files = files;
        HostScreen = screen!;
        // The leading null entry gives each picker an "all" choice. The order of these arrays is
        // the order in which the choices are offered.
        Statuses = new ReserveStatus?[] { null, ReserveStatus.Open, ReserveStatus.Assigned, ReserveStatus.Resolved, ReserveStatus.Rejected };
        Severities = new ReserveSeverity?[] { null, ReserveSeverity.Urgent, ReserveSeverity.Major, ReserveSeverity.Minor };
        Search = string.Empty;
        Reserves = new ObservableCollection<ReserveRow>();
        SummaryText = string.Empty;
        ErrorMessage = string.Empty;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // Clears only status and severity; OverdueOnly and Search are kept. Both assignments pass
        // through the throttled subscription below, which collapses them into a single reload.
        ResetFiltersCommand = ReactiveCommand.Create(() =>
        {
            StatusFilter = null;
            SeverityFilter = null;
        });
        NewCommand = ReactiveCommand.CreateFromTask(NewAsync);
        AssignCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(AssignAsync);
        OrderCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(OrderAsync);
        // Only acts on rows that can be closed. Clearing IsRejecting keeps the close and reject
        // zones mutually exclusive on a row, and the note starts empty each time a zone opens.
        BeginCloseCommand = ReactiveCommand.Create<ReserveRow>(row =>
        {
            if (row is { CanClose: true })
            {
                row.NoteInput = string.Empty;
                row.IsRejecting = false;
                row.IsClosing = true;
            }
        });
        BeginRejectCommand = ReactiveCommand.Create<ReserveRow>(row =>
        {
            if (row is { CanClose: true })
            {
                row.NoteInput = string.Empty;
                row.IsClosing = false;
                row.IsRejecting = true;
            }
        });
        // Hides both inline zones but leaves NoteInput as typed; it is cleared only when a zone is
        // opened again.
        DismissCommand = ReactiveCommand.Create<ReserveRow>(row =>
        {
            if (row is not null)
                row.IsClosing = row.IsRejecting = false;
        });
        ConfirmResolveCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(ResolveAsync);
        ConfirmRejectCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(RejectAsync);
        LetterCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(LetterAsync);
        EditCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(EditAsync);
        AttachPhotoCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(AttachPhotoAsync);
        OpenPhotoCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(OpenPhotoAsync);
        DetailCommand = ReactiveCommand.CreateFromTask<ReserveRow?>(DetailAsync);
        ClearanceReportCommand = ReactiveCommand.CreateFromTask(ClearanceReportAsync);

        // WhenAnyValue also emits the current values on subscription, so this produces the first
        // load about 150 ms after construction. Throttle turns a burst of keystrokes in Search
        // into one request per pause. ObserveOn returns to the UI thread before bound properties
        // are touched. ViewportWidth is not watched.
        this.WhenAnyValue(x => x.StatusFilter, x => x.SeverityFilter, x => x.OverdueOnly,
                x => x.Search)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(filters =>
            {
                // The new result set may be shorter than the old page offset, so paging restarts
                // at the first page.
                CurrentPage = 1;
                this.RaisePropertyChanged("ActiveFilterCount");
                // Not awaited. LoadAsync reports its failures from its own catch block.
                _ = LoadAsync();
            });
        CurrentPage = 1;
        BeginLoading();
    }

    public IScreen HostScreen { get; }

    /// <summary>Segment d'URL routable.</summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    public IEnumerable<ReserveStatus?> Statuses { get; }

    /// <summary>Filtre serveur "etat" (null = tous).</summary>
    [Reactive] public ReserveStatus? StatusFilter { get; set; }

    public IEnumerable<ReserveSeverity?> Severities { get; }

    /// <summary>Filtre serveur "gravite" (null = toutes).</summary>
    [Reactive] public ReserveSeverity? SeverityFilter { get; set; }

    /// <summary>Filtre : reserves en retard uniquement.</summary>
    [Reactive] public bool OverdueOnly { get; set; }

    /// <summary>The page's current width, pushed by the view on every resize.</summary>
    [Reactive] public double ViewportWidth { get; set; }

    /// <summary>Filtre : recherche texte libre.</summary>
    [Reactive] public string? Search { get; set; }

    [Reactive] public ObservableCollection<ReserveRow> Reserves { get; set; } = null!;

    [Reactive] public string? SummaryText { get; set; }

    [Reactive] public string? ErrorMessage { get; set; }

    /// <summary>
    /// HasError and HasReserves are computed, not reactive. Any change to ErrorMessage or Reserves
    /// must therefore be followed by Raise or Slice, or the view keeps showing stale values.
    /// </summary>
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public bool HasReserves => Reserves.Count > 0;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }

    /// <summary>Ouvre la creation d'une reserve en page glissante.</summary>
    public ReactiveCommand<Unit, Unit> NewCommand { get; }

    public ReactiveCommand<ReserveRow, Unit> AssignCommand { get; }

    /// <summary>Ouvre l'ordre d'intervention de la reserve.</summary>
    public ReactiveCommand<ReserveRow, Unit> OrderCommand { get; }

    /// <summary>Ouvre la zone inline d'une action (cloture ou rejet) sur la ligne.</summary>
    public ReactiveCommand<ReserveRow, Unit> BeginCloseCommand { get; }

    public ReactiveCommand<ReserveRow, Unit> BeginRejectCommand { get; }

    public ReactiveCommand<ReserveRow, Unit> DismissCommand { get; }

    public ReactiveCommand<ReserveRow, Unit> ConfirmResolveCommand { get; }

    public ReactiveCommand<ReserveRow, Unit> ConfirmRejectCommand { get; }

    /// <summary>Ouvre le courrier de rejet de la reserve.</summary>
    public ReactiveCommand<ReserveRow, Unit> LetterCommand { get; }

    /// <summary>Ouvre la reserve en modification.</summary>
    public ReactiveCommand<ReserveRow, Unit> EditCommand { get; }

    /// <summary>Joint une photo a la cloture d'une reserve.</summary>
    public ReactiveCommand<ReserveRow, Unit> AttachPhotoCommand { get; }

    /// <summary>Ouvre la photo de cloture jointe a la reserve.</summary>
    public ReactiveCommand<ReserveRow, Unit> OpenPhotoCommand { get; }
    public ReactiveCommand<ReserveRow, Unit> DetailCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearanceReportCommand { get; }

    /// <summary>
    /// The base-class load hook does a full fetch, not just a page slice.
    /// </summary>
    protected override async Task OnLoadAsync() => await LoadAsync();

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Reserve" };

    /// <summary>
    /// Paging only re-slices the cached _all; the reserve service is not called.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            ErrorMessage = string.Empty;
            var filter = new ReserveFilterDto
            {
                Status = StatusFilter,
                Severity = SeverityFilter,
                OverdueOnly = OverdueOnly,
                Search = Search
            };
            var list = await _reserves.GetAsync(filter);
            // _all is replaced only after the fetch succeeds. On failure the previous list and
            // page stay shown, next to the error.
            _all = list;
            // An empty filter is passed, so the summary counts open and overdue reserves across
            // all reserves, whatever filters are selected.
            var counts = await _reserves.CountAsync(new ReserveFilterDto());
            // Plural.Sentence chooses the one- or many-form key from each count. The two sentences
            // are joined by a middle dot.
            SummaryText = $"{Plural.Sentence(counts.Open, "ReserveOpenOne", "ReserveOpenMany")} · " +
                          $"{Plural.Sentence(counts.Overdue, "ReserveLateOne", "ReserveLateMany")}";
            Slice();
            Raise();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des réserves");
            // The exception message is used as the localization key, and the same text also goes
            // to DisplayLoadError.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private void Slice()
    {
        // Guards against a page past the end. For example, if PageSkipCount is 40 and only 25
        // reserves remain, Skip would yield an empty page, so paging falls back to page 1.
        if (CurrentPage > 1 && PageSkipCount >= _all.Count)
            CurrentPage = 1;
        var page = _all.Skip(PageSkipCount).Take(PageSize).ToList();
        // A new collection of new ReserveRow objects is built on every slice. Inline state held on
        // the old rows (open zones, NoteInput, ResolvedInput, an attached PhotoId) is lost on
        // every reload or page change.
        Reserves = new ObservableCollection<ReserveRow>(page.Select(dto => new ReserveRow(dto)));
        // Passes the total count and the size of this page to the base paging state.
        UpdatePagingTotals(_all.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasReserves));
    }

    private void Raise()
    {
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(HasReserves));
    }

    private async Task NewAsync()
    {
        // A null DTO in the context opens the editor in create mode; EditAsync passes the existing
        // DTO instead.
        var editor = (AddEditReserveViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditReserveViewModel), new ReserveEditorContext(null));
        var saved = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditReserveViewModel>(editor);
        // A null result means the page was cancelled, so no reload is made.
        if (saved is null)
            return; // annule
        await LoadAsync();
    }

    private async Task DetailAsync(ReserveRow? row)
    {
        if (row is null)
            return;
        var detail = (ReserveDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(ReserveDetailViewModel), new ReserveDetailContext(row.Dto.Id));
        await SlidingContentService.Instance.OpenSlidingContentAsync<ReserveDetailViewModel>(detail);
        // Reloads even when the detail page returns nothing.
        await LoadAsync(); // la fiche peut changer l'etat
    }
    private async Task ClearanceReportAsync()
    {
        var report = (ClearanceReportViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(ClearanceReportViewModel), new ClearanceReportContext(null));
        // The report does not change reserves, so no reload follows.
        await SlidingContentService.Instance.OpenSlidingContentAsync<ClearanceReportViewModel>(report);
    }

    private async Task AssignAsync(ReserveRow? row)
    {
        // Only open reserves can be assigned; other rows are ignored.
        if (row is null || !row.IsOpen)
            return;
        var dialog = (AssignReserveViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AssignReserveViewModel), new ReserveAssignmentContext(row.Dto));
        var dto = await SlidingContentService.Instance.OpenSlidingContentAsync<AssignReserveViewModel>(dialog);
        if (dto is null)
            return; // annule
        await LoadAsync();
    }

    private async Task OrderAsync(ReserveRow? row)
    {
        // Rows without an intervention order are ignored. A failure is logged with the reserve id
        // and shown through ErrorMessage; the list is not reloaded.
        if (row is null || !row.HasOrder)
            return;
        try
        {
            await _orders.OpenAsync(row.Dto.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture de l'ordre d'intervention {ReserveId}", row.Dto.Id);
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
        }
    }

    private Task ResolveAsync(ReserveRow? row)
    {
        if (row is null || !row.CanClose)
            return Task.CompletedTask;
        // The resolution date defaults to today when none was entered. NoteInput comes from the
        // inline close zone, and PhotoId from AttachPhotoAsync, which stores it only on the row
        // until this call sends it.
        return RunAsync(() => _reserves.ResolveAsync(row.Dto.Id, row.ResolvedInput ?? DateTime.Today,
            row.NoteInput, row.PhotoId));
    }

    /// <summary>Ouvre la page de modification de la reserve (sliding page).</summary>
    private async Task EditAsync(ReserveRow? row)
    {
        // Rows that cannot be edited are ignored. A non-null result from the editor triggers a
        // reload.
        if (row is null || !row.CanEdit)
            return;
        var editor = (AddEditReserveViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditReserveViewModel), new ReserveEditorContext(row.Dto));
        var saved = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditReserveViewModel>(editor);
        if (saved is null)
            return; // annule
        await LoadAsync();
    }

    /// <summary>Selectionne une photo de cloture (image) puis l'envoie a l'API de fichiers.</summary>
    private async Task AttachPhotoAsync(ReserveRow? row)
    {
        if (row is null)
            return;
        // A null pick means the user cancelled the picker, so nothing is uploaded.
        var picked = await ImagePicker.PickAsync();
        if (picked is null)
            return;
        try
        {
            var file = await _files.UploadFile(picked.Name, picked.Content);
            if (file is null)
                return;
            // The uploaded file's id is kept only on the row and is sent with the resolution.
            // HasPhoto is raised by hand because it is derived from these fields.
            row.PhotoId = file.Id;
            row.PhotoName = picked.Name;
            row.RaisePropertyChanged(nameof(ReserveRow.HasPhoto));
        }
        catch (Exception ex)
        {
            // Upload errors go to DisplayError and not to ErrorMessage, so HasError is unaffected.
            DisplayError(ex.Message);
        }
    }

    /// <summary>Ouvre le fichier joint (photo de cloture).</summary>
    private async Task OpenPhotoAsync(ReserveRow? row)
    {
        // Opens the photo already stored on the DTO, not the row's pending PhotoId. The pattern
        // fails, and the method returns, when the row is null or has no stored photo id.
        if (row?.Dto.ResolutionPhotoId is not Guid id)
            return;
        try
        {
            // As stored documents open: the shared copy, a local copy, or the stored bytes.
            await _files.OpenFileById(id);
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    private Task RejectAsync(ReserveRow? row)
    {
        if (row is null || !row.CanClose)
            return Task.CompletedTask;
        // A rejection sends only the note; no date or photo is sent.
        return RunAsync(() => _reserves.RejectAsync(row.Dto.Id, row.NoteInput));
    }

    /// <summary>Ouvre le courrier de rejet de la reserve.</summary>
    private async Task LetterAsync(ReserveRow? row)
    {
        // Rows without a rejection letter are ignored; errors are handled the same way as in
        // OrderAsync.
        if (row is null || !row.HasLetter)
            return;
        try
        {
            await _letters.OpenAsync(row.Dto.Id);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture du courrier de rejet {ReserveId}", row.Dto.Id);
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
        }
    }

    /// <summary>Execute une action de cloture/rejet puis recharge la liste.</summary>
    private async Task RunAsync(Func<Task<ReserveDto>> action)
    {
        // The DTO returned by the action is discarded; the reload fetches fresh state instead. If
        // the action throws, no reload happens and the error is shown. LoadAsync reports its own
        // failures.
        try
        {
            ErrorMessage = string.Empty;
            await action();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Traitement d'une réserve");
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
        }
    }
}
