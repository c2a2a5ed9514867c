/*
 * Drives a sliding panel that creates or edits a follow-up reminder on a client or supplier. The
 * constructor sets the defaults, wires the commands and subscribes to changes, then starts the
 * lazy load. OnLoadAsync fills the user list and, when editing, the follow-up's stored values,
 * then loads the party list. LoadPartiesAsync is called again whenever the party kind changes.
 * Save goes to CreateAsync, which logs a new note interaction carrying the follow-up, or to
 * UpdateAsync, which rewrites the existing interaction with new follow-up fields. The panel closes
 * only after a save succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Suppliers;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// The follow-up editor (create or edit) as sliding-panel content.
/// </summary>
public class AddEditFollowUpViewModel : LazyLoadedViewModelBase
{
    /// <summary>Time of day given to follow-up due dates.</summary>
    private static readonly TimeSpan DefaultFollowUpTime = new(9, 0, 0);

    private readonly IPartyInteractionAppService _interactions;
    private readonly IClientAppService _clients;
    private readonly ISupplierAppService _suppliers;
    private readonly IUserAppService _users;
    /// <summary>
    /// Null means the panel creates a new follow-up; otherwise it holds the follow-up being edited
    /// and selects the update path.
    /// </summary>
    private readonly FollowUpDto? _edit;
    /// <summary>
    /// True only while OnLoadAsync assigns values, so the EditPartyType subscription does not clear
    /// the party or start a second list load during that time.
    /// </summary>
    private bool _loading;

    public AddEditFollowUpViewModel(
        IPartyInteractionAppService interactions,
        IClientAppService clients,
        ISupplierAppService suppliers,
        IUserAppService users,
        FollowUpEditorContext? context = null)
    {
        PartyTypes =
        [
            new PartyTypeOption(PartyType.Client, "Client"),
            new PartyTypeOption(PartyType.Supplier, "Supplier")
        ];
        // The default due date for a new follow-up is three days after today, with no time part;
        // At adds the time of day when saving.
        EditDueDate = DateTime.Now.Date.AddDays(3);
        EditNote = string.Empty;
        EditPriority = FollowUpPriority.Normal;
        Priorities = Enum.GetValues<FollowUpPriority>();
        Recurrences =
        [
            new RecurrenceOption(FollowUpRecurrence.None, "RepeatNone"),
            new RecurrenceOption(FollowUpRecurrence.Weekly, "RepeatWeekly"),
            new RecurrenceOption(FollowUpRecurrence.Fortnightly, "RepeatFortnightly"),
            new RecurrenceOption(FollowUpRecurrence.Monthly, "RepeatMonthly"),
            new RecurrenceOption(FollowUpRecurrence.Quarterly, "RepeatQuarterly"),
            new RecurrenceOption(FollowUpRecurrence.Yearly, "RepeatYearly")
        ];
        AssignableUsers = [];
        EditorError = string.Empty;

        _interactions = interactions;
        _clients = clients;
        _suppliers = suppliers;
        _users = users;
        _edit = context?.Edit;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        // This closes the panel by view-model type, while a successful save closes this instance
        // directly.
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditFollowUpViewModel>());

        // Changing the kind reloads the party list; changing date/party refreshes the validation state.
        this.WhenAnyValue(x => x.EditPartyType)
            .Skip(1)
            .Subscribe(kind =>
            {
                // During loading, OnLoadAsync sets the kind and loads the parties itself once the
                // flag is cleared.
                if (_loading)
                {
                    return;
                }

                // The picked party belongs to the old kind, so it is cleared before the list is
                // replaced.
                EditParty = null;
                RaiseEditorState();
                // The load is not awaited. LoadPartiesAsync catches its own errors and drops
                // results for a kind that is no longer selected.
                _ = LoadPartiesAsync();
            });
        // Skip(1) drops the value WhenAnyValue emits on subscribe, so only real changes refresh
        // the validation properties.
        this.WhenAnyValue(x => x.EditParty, x => x.EditDueDate)
            .Skip(1)
            .Subscribe(_ => RaiseEditorState());

        // Triggers the base class's lazy load, which leads to OnLoadAsync.
        BeginLoading();
    }

    /// <summary>Editing a follow-up (the party locked) or creating one.</summary>
    public bool IsEditingExisting => _edit is not null;

    /// <summary>"Edit follow-up" or "New follow-up".</summary>
    public string EditorTitle => LanguageLocalizer.Instance[IsEditingExisting ? "FollowUpEdit" : "FollowUpNew"];

    /// <summary>The party picker is hidden when editing (a follow-up has one subject).</summary>
    public bool CanChooseParty => !IsEditingExisting;

    /// <summary>The party's name, shown while editing.</summary>
    public string PartyName => _edit?.PartyName ?? string.Empty;

    public IReadOnlyList<PartyTypeOption> PartyTypes { get; }

    [Reactive]
    public PartyTypeOption? EditPartyType { get; set; }

    [Reactive]
    public List<FollowUpPartyOption> Parties { get; set; } = [];

    [Reactive]
    public FollowUpPartyOption? EditParty { get; set; }

    [Reactive]
    public DateTime? EditDueDate { get; set; }

    [Reactive]
    public string? EditNote { get; set; }

    [Reactive]
    public FollowUpPriority EditPriority { get; set; }

    public IEnumerable<FollowUpPriority> Priorities { get; }

    [Reactive]
    public RecurrenceOption? EditRecurrence { get; set; }

    public IReadOnlyList<RecurrenceOption> Recurrences { get; }

    [Reactive]
    public UserDto? EditAssignee { get; set; }

    /// <summary>Users offered as the follow-up's owner.</summary>
    [Reactive]
    public List<UserDto> AssignableUsers { get; set; }

    /// <summary>Ghost text under the save button, or empty when saving is allowed.</summary>
    public string ValidationMessage
    {
        get
        {
            var l = LanguageLocalizer.Instance;
            // The party check comes first and applies only when creating. A new follow-up with
            // neither party nor date shows FollowUpNeedsParty. When editing, a missing date shows
            // FollowUpNeedsDueDate.
            if (CanChooseParty && EditParty is null) return l["FollowUpNeedsParty"];
            if (EditDueDate is null) return l["FollowUpNeedsDueDate"];
            return string.Empty;
        }
    }

    public bool HasValidationMessage => !string.IsNullOrEmpty(ValidationMessage);

    public bool CanSaveFollowUp => !HasValidationMessage;

    [Reactive]
    public string? EditorError { get; set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // The view stays in its not-loaded state until parties and validation are ready at the end
        // of this method.
        Loaded(false);
        _loading = true;
        try
        {
            // Assignable users (all users).
            AssignableUsers = await _users.GetAllUsers();

            if (_edit is not null)
            {
                // Editing: preload the follow-up's particulars.
                EditPartyType = PartyTypes.FirstOrDefault(p => p.Value == _edit.PartyType);
                EditDueDate = _edit.DueDate;
                // A null stored note becomes empty so the text box never gets null.
                EditNote = _edit.Note ?? string.Empty;
                EditPriority = _edit.Priority;
                EditRecurrence = Recurrences.FirstOrDefault(r => r.Value == _edit.Recurrence);

                // The current assignee, preselected in the combo box.
                var base_ = await _interactions.GetInteractionAsync(_edit.InteractionId);
                // The assignee lives on the interaction record, not on the follow-up DTO, so it
                // needs this extra fetch. A missing interaction gives a null assignee.
                var assignee = base_?.FollowUpAssignedToUserId;
                // If the stored user id is not among the loaded users, FirstOrDefault gives null
                // and nothing is preselected.
                EditAssignee = assignee is { } a
                    ? AssignableUsers.FirstOrDefault(u => u.Id == a)
                    : null;
            }
            else
            {
                // A new follow-up starts as a Client with no repeat, the first entries of each
                // list.
                EditPartyType = PartyTypes[0];
                EditRecurrence = Recurrences[0];
            }
        }
        finally
        {
            // The flag is cleared in finally so a failed fetch cannot leave the kind subscription
            // muted.
            _loading = false;
        }

        // Editing locks the party, so no list is needed and the stored PartyName is shown instead.
        if (CanChooseParty)
        {
            await LoadPartiesAsync();
        }

        // The loaded values change what ValidationMessage returns, so bindings are told to read it
        // again.
        RaiseEditorState();
        Loaded(true);
    }

    private async Task LoadPartiesAsync()
    {
        // A null selection is treated as Client, the same fallback used by the checks below.
        var kind = EditPartyType?.Value ?? PartyType.Client;
        try
        {
            // Each list is built from the short list service of its kind and sorted by name before
            // being assigned.
            var parties = kind == PartyType.Supplier
                ? (await _suppliers.GetShortSuppliersListAsync())
                    .Select(s => new FollowUpPartyOption(PartyType.Supplier, s.Id, s.Name))
                    .OrderBy(p => p.Name).ToList()
                : (await _clients.GetShortClientsListAsync())
                    .Select(c => new FollowUpPartyOption(PartyType.Client, c.Id, c.Name))
                    .OrderBy(p => p.Name).ToList();
            // A list of a kind that is no longer chosen is dropped.
            if (kind != (EditPartyType?.Value ?? PartyType.Client)) return;
            // Reached only if the kind did not change while the await was pending, so a slow
            // earlier load cannot overwrite a newer list.
            Parties = parties;
        }
        catch (Exception ex)
        {
            // A failed lookup leaves an empty list and shows why.
            AppLog.Error(ex, "Loading the follow-up editor's party list failed");
            if (kind != (EditPartyType?.Value ?? PartyType.Client)) return;
            Parties = [];
            // The exception message is looked up through the localizer and shown in the editor's
            // error text.
            EditorError = LanguageLocalizer.Instance[ex.Message];
        }
    }

    private void RaiseEditorState()
    {
        // All three properties are computed, so they only update in the view when raised by hand
        // here.
        this.RaisePropertyChanged(nameof(ValidationMessage));
        this.RaisePropertyChanged(nameof(HasValidationMessage));
        this.RaisePropertyChanged(nameof(CanSaveFollowUp));
    }

    private async Task SaveAsync()
    {
        // SaveCommand has no canExecute, so this guard is the only check. It also gives a non-null
        // due date to the save methods.
        if (!CanSaveFollowUp || EditDueDate is not { } due)
        {
            return;
        }

        // Clears any error left from an earlier attempt before trying again.
        EditorError = string.Empty;
        try
        {
            bool saved;
            if (_edit is not null)
            {
                saved = await UpdateAsync(_edit, due);
            }
            else
            {
                saved = await CreateAsync(due);
            }

            // False means nothing was saved: no party when creating, or the interaction is gone
            // when updating. The panel stays open with any error that was set.
            if (!saved)
            {
                return;
            }
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception ex)
        {
            // A failing service call keeps the panel open and shows the localized message.
            EditorError = LanguageLocalizer.Instance[ex.Message];
        }
    }

    /// <summary>Creates a standalone follow-up: a manual note on the party.</summary>
    private async Task<bool> CreateAsync(DateTime due)
    {
        if (EditParty is not { } party)
        {
            return false;
        }

        // The trimmed note fills the subject, notes and follow-up note alike, so text such as "
        // call back " is stored as "call back" in all three.
        var note = EditNote?.Trim() ?? string.Empty;
        // The new follow-up is a Note interaction dated now, with its due date moved to the
        // default time of day by At.
        await _interactions.LogAsync(new CreatePartyInteractionDto
        {
            Party = new PartyRef(party.Type, party.Id),
            Type = InteractionType.Note,
            Subject = note,
            Notes = note,
            OccurredAt = DateTime.Now,
            FollowUpDate = At(due),
            FollowUpNote = note,
            FollowUpAssignedToUserId = EditAssignee?.Id,
            FollowUpPriority = EditPriority,
            FollowUpRecurrence = EditRecurrence?.Value ?? FollowUpRecurrence.None
        });
        return true;
    }

    /// <summary>Edits the pending follow-up's due date, note, priority and recurrence.</summary>
    private async Task<bool> UpdateAsync(FollowUpDto followUp, DateTime due)
    {
        // The interaction is fetched again so its current values can be copied into the full
        // update below.
        var interaction = await _interactions.GetInteractionAsync(followUp.InteractionId);
        if (interaction is null)
        {
            // The interaction no longer exists, so the save stops and the panel stays open.
            EditorError = LanguageLocalizer.Instance["FollowUpGone"];
            return false;
        }

        // Every non-follow-up field is copied from the fetched record, so only the follow-up
        // fields change. The party comes from the follow-up, and IsFollowUpCompleted keeps its
        // stored value.
        await _interactions.UpdateInteractionAsync(new EditPartyInteractionDto
        {
            Id = interaction.Id,
            Party = new PartyRef(followUp.PartyType, followUp.PartyId),
            Type = interaction.Type,
            Direction = interaction.Direction,
            Outcome = interaction.Outcome,
            Subject = interaction.Subject,
            Notes = interaction.Notes,
            OccurredAt = interaction.OccurredAt,
            DurationMinutes = interaction.DurationMinutes,
            PropertyKind = interaction.PropertyKind,
            PropertyId = interaction.PropertyId,
            PropertyName = interaction.PropertyName,
            ViewingFeedback = interaction.ViewingFeedback,
            AttachmentId = interaction.AttachmentId,
            IsSystemGenerated = interaction.IsSystemGenerated,
            IsFollowUpCompleted = interaction.IsFollowUpCompleted,
            FollowUpDate = At(due),
            FollowUpNote = EditNote?.Trim() ?? string.Empty,
            FollowUpAssignedToUserId = EditAssignee?.Id,
            FollowUpPriority = EditPriority,
            FollowUpRecurrence = EditRecurrence?.Value ?? FollowUpRecurrence.None
        });
        // Returning true lets SaveAsync close the panel.
        return true;
    }

    /// <summary>A date at the default follow-up time.</summary>
    private static DateTime At(DateTime day) => day.Date.Add(DefaultFollowUpTime);
}
