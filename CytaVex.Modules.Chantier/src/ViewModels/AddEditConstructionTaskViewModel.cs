/*
 * Drives the sliding form that creates or edits a construction task, using the site and optional
 * edited task from the editor context. The constructor takes the site from the context, defaults
 * the priority, watches for site changes and then starts lazy loading. OnLoadAsync fills users,
 * suppliers and phases, and when editing copies the task's values and its blocker choices into the
 * form. ReloadPhasesAsync serves both the first load and later site changes, and drops results for
 * a site that is no longer selected. ConfirmAsync checks site, phase and title, saves one DTO and
 * closes the form, reporting every failure through ShowError.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Clients.Dtos;
using CytaVex.Suppliers;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

public class AddEditConstructionTaskViewModel : LazyLoadedViewModelBase
{
    private readonly IConstructionAppService _construction;
    private readonly IUserAppService _users;
    private readonly ISupplierAppService _suppliers;
    private readonly ConstructionTaskEditorContext _context;

    public AddEditConstructionTaskViewModel(IConstructionAppService construction,
        IUserAppService users,
        ISupplierAppService suppliers,
        ConstructionTaskEditorContext context)
    {
        _construction = construction;
        _users = users;
        _suppliers = suppliers;
        _context = context;

        SelectedCarrier = context.Carrier;
        // Index 1 is the Normal entry of the Priorities list declared below, so reordering that
        // list changes the default for new tasks.
        SelectedPriority = Priorities[1];

        // Skip(1) drops the value set just above, so OnLoadAsync loads the phases once. Later site
        // changes reload them without being awaited, so their failure is shown on the form.
        this.WhenAnyValue(x => x.SelectedCarrier)
            .Skip(1)
            .Subscribe(__ => _ = ReloadPhasesAsync(showsError: true));

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditConstructionTaskViewModel>(null));

        BeginLoading();
    }

    public bool IsEdit => _context.Edit != null;
    /// <summary>
    /// The site picker appears only for a new task opened without a site; an edited task never
    /// offers it.
    /// </summary>
    public bool AsksForSite => !_context.Carrier.HasValue && _context.Edit == null;
    public string Title => LanguageLocalizer.Instance[IsEdit ? "ConstructionTaskEditTitle" : "ConstructionTaskNewTitle"];

    protected override async Task OnLoadAsync()
    {
        var users = await _users.GetAllUsers();
        Users = users.OrderBy(u => u.FullName).ToList();

        var suppliers = await _suppliers.GetShortSuppliersListAsync();
        Suppliers = suppliers.OrderBy(supplier => supplier.Name).ToList();

        if (SelectedCarrier.HasValue)
        {
            await ReloadPhasesAsync();
        }

        if (_context.Edit is { } edit)
        {
            TaskTitle = edit.Title;
            Description = edit.Description ?? string.Empty;
            StartDate = edit.StartDate;
            EndDate = edit.EndDate;
            // ReloadPhasesAsync has already selected a phase, which this overrides; if the edited
            // phase is not in the list, SelectedPhase becomes null and ConfirmAsync refuses to
            // save.
            SelectedPhase = Phases.FirstOrDefault(p => p.Id == edit.PhaseId);
            SelectedUser = Users.FirstOrDefault(u => u.Id == edit.AssigneeUserId);
            // Subcontracting is inferred from the presence of a supplier, matching how
            // ConfirmAsync sends either a supplier or an assignee.
            IsSubcontracted = edit.SupplierId != null;
            SelectedSupplier = Suppliers.FirstOrDefault(s => s.Id == edit.SupplierId);
            SelectedPriority = Priorities.FirstOrDefault(p => p.Value == edit.Priority);
            // The set lets each offered blocker be marked as already chosen in constant time.
            var chosen = edit.BlockedByTaskIds.ToHashSet();
            var taskToEdit = edit.Id;
            Blockers = new ObservableCollection<BlockerChoice>(
                (await _construction.GetPossibleBlockersAsync(edit.PhaseId, taskToEdit))
                .Select(c => new BlockerChoice(c, chosen.Contains(c.Id))));
            // Blockers is replaced rather than changed, so the computed HasBlockerChoices needs
            // this explicit notification.
            this.RaisePropertyChanged(nameof(HasBlockerChoices));
        }
    }

    private async Task ReloadPhasesAsync(bool showsError = false)
    {
        // The site and current phase are captured before the lists are cleared, so the previous
        // phase can be kept and a stale reply detected.
        var requested = SelectedCarrier;
        var keepPhaseId = SelectedPhase?.Id;
        // Clearing first stops the old site's phases from staying selectable while the request
        // runs.
        Phases = new List<ConstructionPhaseOption>();
        SelectedPhase = null;
        List<ConstructionPhaseOption> loaded;
        try
        {
            loaded = requested is { } site
                ? (await _construction.GetPhasesAsync(site))
                    .OrderBy(p => p.Order)
                    .Select(p => new ConstructionPhaseOption(p.Id, p.Name))
                    .ToList()
                : new List<ConstructionPhaseOption>();
        }
        catch (Exception ex) when (showsError)
        {
            // An error for a site the user has already left is not shown.
            if (Equals(requested, SelectedCarrier))
            {
                ShowError(ex.Message);
            }
            return;
        }

        // If the site changed from A to B during A's request, A's phases arrive here and are
        // dropped; B's own reload fills the list.
        if (!Equals(requested, SelectedCarrier))
        {
            return;
        }

        Phases = loaded;
        // With phases P1, P2 and P2 previously selected, P2 stays selected; if P2 is absent, P1 is
        // chosen; an empty list leaves null.
        SelectedPhase = Phases.FirstOrDefault(p => p.Id == keepPhaseId) ?? Phases.FirstOrDefault();
        this.RaisePropertyChanged(nameof(HasNoPhase));
    }

    /// <summary>
    /// True when a site is chosen but it has no phases, as opposed to no site chosen yet.
    /// </summary>
    public bool HasNoPhase => SelectedCarrier.HasValue && Phases.Count == 0;
    [Reactive] public CarrierRef? SelectedCarrier { get; set; }
    [Reactive] public List<ConstructionPhaseOption> Phases { get; set; } = new();
    [Reactive] public ConstructionPhaseOption SelectedPhase { get; set; }
    [Reactive] public List<UserDto> Users { get; set; } = new();
    [Reactive] public UserDto SelectedUser { get; set; }
    [Reactive] public bool IsSubcontracted { get; set; }
    [Reactive] public List<SelectItemDto> Suppliers { get; set; } = new();
    [Reactive] public SelectItemDto SelectedSupplier { get; set; }
    [Reactive] public string TaskTitle { get; set; } = string.Empty;
    [Reactive] public string Description { get; set; } = string.Empty;
    [Reactive] public DateTime? StartDate { get; set; }
    [Reactive] public DateTime? EndDate { get; set; }

    public List<ConstructionPriorityOption> Priorities { get; } =
    [
        new(ConstructionTaskPriority.Low, LanguageLocalizer.Instance["ConstructionTaskPriority_Low"]),
        new(ConstructionTaskPriority.Normal, LanguageLocalizer.Instance["ConstructionTaskPriority_Normal"]),
        new(ConstructionTaskPriority.High, LanguageLocalizer.Instance["ConstructionTaskPriority_High"]),
    ];

    [Reactive] public ConstructionPriorityOption SelectedPriority { get; set; }
    [Reactive] public ObservableCollection<BlockerChoice> Blockers { get; set; } = new();
    public bool HasBlockerChoices => Blockers.Count > 0;

    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private async Task ConfirmAsync()
    {
        Error = string.Empty;
        // Checks run in order site, phase, title, and only the first failure is shown.
        if (SelectedCarrier is not { } site)
        {
            ShowError(LanguageLocalizer.Instance["ConstructionTaskNeedsSite"]);
            return;
        }

        if (SelectedPhase is not { } phase)
        {
            ShowError(LanguageLocalizer.Instance["ConstructionTaskNeedsPhase"]);
            return;
        }

        if (string.IsNullOrWhiteSpace(TaskTitle))
        {
            ShowError(LanguageLocalizer.Instance["ConstructionTaskNeedsTitle"]);
            return;
        }

        try
        {
            await _construction.SaveTaskAsync(new SaveConstructionTaskDto
            {
                Id = _context.Edit?.Id ?? Guid.Empty,
                RowVersion = _context.Edit?.RowVersion,
                PhaseId = phase.Id,
                Title = TaskTitle.Trim(),
                Description = string.IsNullOrWhiteSpace(Description) ? null : Description.Trim(),
                AssigneeUserId = IsSubcontracted ? null : SelectedUser?.Id,
                SupplierId = IsSubcontracted ? SelectedSupplier?.Id : null,
                StartDate = StartDate,
                EndDate = EndDate,
                Priority = SelectedPriority?.Value ?? ConstructionTaskPriority.Normal,
                BlockedByTaskIds = IsEdit ? Blockers.Where(b => b.IsChosen).Select(b => b.Id).ToList() : null,
            });

            // The form closes only after a successful save; on failure it stays open with the
            // message.
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    private void ShowError(string message)
    {
        Error = message;
        // HasError is computed from Error, so it is raised by hand after each new message.
        this.RaisePropertyChanged(nameof(HasError));
    }
}
