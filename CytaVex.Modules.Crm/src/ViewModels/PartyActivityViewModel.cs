/*
 * Shows and changes one party's CRM activity. Loading fetches the users, the available properties,
 * the header (status and owner) and the whole timeline into _all. Filtering by type and paging are
 * done in memory by Slice, which groups the current page by day. Every change made from the header
 * or the timeline goes through RunAsync, which reloads both afterwards. The composer both logs and
 * edits entries: _editingId decides which. Moving a client to Lost is split between
 * ChangeStatusAsync and ConfirmLossAsync through _pendingLoss.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.Module.Crm.Models;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// A person's (client or supplier) activity: pipeline stage and owner in the header, the composer
/// that logs a new activity, and the timeline grouped by day.
/// </summary>
public class PartyActivityViewModel : PagedListViewModelBase
{
    private readonly IPartyInteractionAppService _interactions;
    private readonly IPropertyMatchingAppService _matching;
    private readonly IUserAppService _users;
    /// <summary>
    /// Identifies the person whose status, owner and timeline every service call reads or changes.
    /// </summary>
    private readonly PartyRef _party;
    /// <summary>
    /// The full timeline, not one page; Slice cuts pages and filters from it.
    /// </summary>
    private List<PartyInteractionModel> _all = new();
    /// <summary>
    /// Set by EditInteraction and cleared by ResetComposer. When it is not null, saving updates
    /// that entry instead of logging a new one.
    /// </summary>
    private Guid? _editingId;
    /// <summary>
    /// The Lost stage waiting for a reason; it is applied only by ConfirmLossAsync.
    /// </summary>
    private StageOption? _pendingLoss;

    public PartyActivityViewModel(
        IPartyInteractionAppService interactions,
        IPropertyMatchingAppService matching,
        IUserAppService users,
        PartyRef party)
    {
        _interactions = interactions;
        _matching = matching;
        _users = users;
        _party = party;

        // Suppliers get every SupplierStatus value, with Distinct dropping values repeated under
        // several names. Clients get a fixed list in pipeline order. In both cases the option's
        // value is the enum's int.
        Stages = party.Type == PartyType.Supplier
            ? Enum.GetValues<SupplierStatus>().Distinct().Select(s => new StageOption((int)s, s.ToString())).ToList()
            : new[] { ClientStatus.New, ClientStatus.InProgress, ClientStatus.Qualified, ClientStatus.Viewing, ClientStatus.Negotiating, ClientStatus.Won, ClientStatus.Lost }
                .Select(s => new StageOption((int)s, s.ToString())).ToList();
        // None is not offered as a reason, and each label key is "Loss" followed by the value's
        // name.
        LossReasons = Enum.GetValues<LossReason>().Where(r => r != LossReason.None)
            .Select(r => new LossReasonOption(r, "Loss" + r)).ToList();
        // None comes first, so ResetComposer's FirstOrDefault selects it as the default feedback.
        Feedbacks = new[] { ViewingFeedback.None, ViewingFeedback.Positive, ViewingFeedback.Neutral, ViewingFeedback.Negative }
            .Select(f => new ViewingFeedbackOption(f, "Feedback" + f)).ToList();
        // None comes first, so a reset composer has no recurrence.
        Recurrences =
        [
            new RecurrenceOption(FollowUpRecurrence.None, "RepeatNone"),
            new RecurrenceOption(FollowUpRecurrence.Weekly, "RepeatWeekly"),
            new RecurrenceOption(FollowUpRecurrence.Fortnightly, "RepeatFortnightly"),
            new RecurrenceOption(FollowUpRecurrence.Monthly, "RepeatMonthly"),
            new RecurrenceOption(FollowUpRecurrence.Quarterly, "RepeatQuarterly"),
            new RecurrenceOption(FollowUpRecurrence.Yearly, "RepeatYearly")
        ];

        ChangeStatusCommand = ReactiveCommand.CreateFromTask<StageOption>(ChangeStatusAsync);
        ConfirmLossCommand = ReactiveCommand.CreateFromTask(ConfirmLossAsync);
        // Cancelling drops the pending stage, and the status stays as it was.
        CancelLossCommand = ReactiveCommand.Create(() => { _pendingLoss = null; IsLossReasonOpen = false; });
        AssignOwnerCommand = ReactiveCommand.CreateFromTask<UserDto?>(AssignOwnerAsync);
        LogInteractionCommand = ReactiveCommand.CreateFromTask(LogInteractionAsync);
        // Closing also resets, so an entry half edited does not come back on the next open.
        CloseComposerCommand = ReactiveCommand.Create(() => { ResetComposer(); IsComposerOpen = false; });
        ResetComposerCommand = ReactiveCommand.Create(ResetComposer);
        EditInteractionCommand = ReactiveCommand.Create<PartyInteractionModel>(EditInteraction);
        DeleteInteractionCommand = ReactiveCommand.CreateFromTask<PartyInteractionModel>(DeleteInteractionAsync);
        CompleteFollowUpCommand = ReactiveCommand.CreateFromTask<PartyInteractionModel>(CompleteFollowUpAsync);

        // The composer holds its defaults before the subscriptions below first fire.
        ResetComposer();
        // Filtering re-slices the loaded timeline from page 1.
        this.WhenAnyValue(x => x.SelectedFilterType).Skip(1).Subscribe(_ => { CurrentPage = 1; Slice(); });
        // ShowsPropertyFields is computed, so its change is raised whenever the type changes.
        this.WhenAnyValue(x => x.ComposerType).Subscribe(_ => this.RaisePropertyChanged(nameof(ShowsPropertyFields)));

        BeginLoading();
    }

    public IReadOnlyList<StageOption> Stages { get; }
    public IReadOnlyList<LossReasonOption> LossReasons { get; }
    public IReadOnlyList<ViewingFeedbackOption> Feedbacks { get; }
    public IReadOnlyList<RecurrenceOption> Recurrences { get; }
    public IReadOnlyList<InteractionType> InteractionTypes { get; } = new[]
    {
        InteractionType.Note, InteractionType.Call, InteractionType.Email, InteractionType.Meeting,
        InteractionType.Visit, InteractionType.Viewing, InteractionType.WhatsApp, InteractionType.Sms
    };
    public IReadOnlyList<InteractionDirection> Directions { get; } = new[] { InteractionDirection.Outbound, InteractionDirection.Inbound };
    /// <summary>
    /// Distinct keeps enum values that have several names from appearing twice.
    /// </summary>
    public IReadOnlyList<InteractionOutcome> Outcomes { get; } = Enum.GetValues<InteractionOutcome>().Distinct().ToList();
    public IReadOnlyList<FollowUpPriority> Priorities { get; } = Enum.GetValues<FollowUpPriority>().Distinct().ToList();

    [Reactive] public int CurrentStatus { get; set; }
    [Reactive] public string CurrentStatusLabel { get; set; } = string.Empty;
    [Reactive] public bool IsLossReasonOpen { get; set; }
    [Reactive] public LossReasonOption? SelectedLossReason { get; set; }
    [Reactive] public string? LossNote { get; set; }

    [Reactive] public List<UserDto> AssignableUsers { get; set; } = new();
    [Reactive] public bool IsOwnerPickerOpen { get; set; }
    [Reactive] public string OwnerName { get; set; } = string.Empty;

    [Reactive] public bool IsComposerOpen { get; set; }
    [Reactive] public bool IsSaving { get; set; }
    [Reactive] public InteractionType? ComposerType { get; set; }
    [Reactive] public string? ComposerSubject { get; set; }
    [Reactive] public string? ComposerNotes { get; set; }
    [Reactive] public InteractionDirection ComposerDirection { get; set; }
    [Reactive] public InteractionOutcome ComposerOutcome { get; set; }
    [Reactive] public DateTime? ComposerOccurredAt { get; set; }
    [Reactive] public decimal? ComposerDurationMinutes { get; set; }
    [Reactive] public bool ComposerHasFollowUp { get; set; }
    [Reactive] public DateTime? ComposerFollowUpDate { get; set; }
    [Reactive] public string? ComposerFollowUpNote { get; set; }
    [Reactive] public UserDto? ComposerFollowUpAssignee { get; set; }
    [Reactive] public FollowUpPriority ComposerFollowUpPriority { get; set; }
    [Reactive] public RecurrenceOption? ComposerFollowUpRecurrence { get; set; }
    [Reactive] public List<PropertyOption> ViewableProperties { get; set; } = new();
    [Reactive] public PropertyOption? ComposerProperty { get; set; }
    [Reactive] public ViewingFeedbackOption? ComposerFeedback { get; set; }

    /// <summary>The property and the feedback belong to viewings and visits only.</summary>
    public bool ShowsPropertyFields => ComposerType is InteractionType.Viewing or InteractionType.Visit;

    [Reactive] public InteractionType? SelectedFilterType { get; set; }
    [Reactive] public ObservableCollection<InteractionDayGroup> Days { get; set; } = new();
    [Reactive] public bool HasInteractions { get; set; }

    public ReactiveCommand<StageOption, Unit> ChangeStatusCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmLossCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelLossCommand { get; }
    public ReactiveCommand<UserDto?, Unit> AssignOwnerCommand { get; }
    public ReactiveCommand<Unit, Unit> LogInteractionCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseComposerCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetComposerCommand { get; }
    public ReactiveCommand<PartyInteractionModel, Unit> EditInteractionCommand { get; }
    public ReactiveCommand<PartyInteractionModel, Unit> DeleteInteractionCommand { get; }
    public ReactiveCommand<PartyInteractionModel, Unit> CompleteFollowUpCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // Users load first, because the header looks the owner's name up in this list and
        // EditInteraction matches assignees against it.
        AssignableUsers = await _users.GetAllUsers();
        ViewableProperties = (await _matching.SearchAvailableAsync())
            .Select(p => new PropertyOption(p, suitsClient: false)).ToList();
        await LoadHeaderAsync();
        await LoadTimelineAsync();
    }

    /// <summary>
    /// A page change needs no fetch, since the whole timeline is already in _all.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private async Task LoadHeaderAsync()
    {
        // The status arrives as an int and is read as the enum that matches the party type. Its
        // name serves as the localizer key.
        CurrentStatus = await _interactions.GetStatusAsync(_party);
        CurrentStatusLabel = LanguageLocalizer.Instance[_party.Type == PartyType.Supplier
            ? ((SupplierStatus)CurrentStatus).ToString()
            : ((ClientStatus)CurrentStatus).ToString()];
        var owner = await _interactions.GetOwnerAsync(_party);
        // An owner id missing from the user list gives an empty name; no owner at all gives the
        // "Unassigned" text.
        OwnerName = owner is { } id
            ? AssignableUsers.FirstOrDefault(u => u.Id == id)?.FullName ?? string.Empty
            : LanguageLocalizer.Instance["Unassigned"];
    }

    private async Task LoadTimelineAsync()
    {
        _all = (await _interactions.GetTimelineAsync(_party)).Select(d => new PartyInteractionModel(d)).ToList();
        Slice();
    }

    private void Slice()
    {
        // Without a filter the full list is used as it is.
        var filtered = SelectedFilterType is { } type ? _all.Where(i => i.Type == type).ToList() : _all;
        // When the current page starts past the end of the filtered entries, after a delete or a
        // narrower filter for example, paging goes back to page 1.
        if (CurrentPage > 1 && PageSkipCount >= filtered.Count)
            CurrentPage = 1;
        var page = filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        // Entries are grouped by the calendar date of OccurredAt. Days appear in the order of
        // their first entry on the page, so they follow the timeline's own order.
        Days = new ObservableCollection<InteractionDayGroup>(page
            .GroupBy(i => i.OccurredAt.Date)
            .Select(g => new InteractionDayGroup(g.Key, g)));
        // HasInteractions reflects the filtered entries, so a filter with no matches shows the
        // empty state.
        HasInteractions = filtered.Count > 0;
        UpdatePagingTotals(filtered.Count, page.Count);
    }

    /// <summary>Moving a client to Lost asks for the reason first; every other stage applies at once.</summary>
    private async Task ChangeStatusAsync(StageOption stage)
    {
        // A missing stage, or the stage already current, changes nothing.
        if (stage is null || stage.Value == CurrentStatus)
            return;
        // Only clients are asked for a reason; supplier stages, including any loss-like one, apply
        // at once.
        if (_party.Type == PartyType.Client && stage.Value == (int)ClientStatus.Lost)
        {
            _pendingLoss = stage;
            // Choices from an earlier loss dialog are cleared.
            SelectedLossReason = null;
            LossNote = null;
            IsLossReasonOpen = true;
            return;
        }
        await RunAsync(async () => await _interactions.SetStatusAsync(_party, stage.Value));
    }

    private async Task ConfirmLossAsync()
    {
        // Without a reason the error is shown and the dialog stays open.
        if (_pendingLoss is null || SelectedLossReason is null)
        {
            DisplayError(LanguageLocalizer.Instance["ChooseLossReason"]);
            return;
        }
        var stage = _pendingLoss;
        // Cleared before the call, so a second confirmation has nothing pending to send.
        _pendingLoss = null;
        IsLossReasonOpen = false;
        await RunAsync(async () => await _interactions.SetStatusAsync(_party, stage.Value, SelectedLossReason.Value, LossNote));
    }

    private async Task AssignOwnerAsync(UserDto? user)
    {
        // A null user passes a null id, which is the choice sent for no owner.
        IsOwnerPickerOpen = false;
        await RunAsync(async () => await _interactions.AssignOwnerAsync(_party, user?.Id));
    }

    private async Task LogInteractionAsync()
    {
        // A type is required; everything else in the composer may stay empty.
        if (ComposerType is not { } type)
        {
            DisplayError(LanguageLocalizer.Instance["ChooseInteractionType"]);
            return;
        }
        var input = new EditPartyInteractionDto
        {
            Party = _party,
            Type = type,
            Direction = ComposerDirection,
            Outcome = ComposerOutcome,
            Subject = ComposerSubject?.Trim(),
            Notes = ComposerNotes?.Trim(),
            OccurredAt = ComposerOccurredAt ?? DateTime.Now,
            DurationMinutes = (int)(ComposerDurationMinutes ?? 0),
            FollowUpDate = ComposerHasFollowUp ? ComposerFollowUpDate : null,
            FollowUpNote = ComposerHasFollowUp ? ComposerFollowUpNote : null,
            FollowUpAssignedToUserId = ComposerHasFollowUp ? ComposerFollowUpAssignee?.Id : null,
            FollowUpPriority = ComposerFollowUpPriority,
            FollowUpRecurrence = ComposerHasFollowUp ? ComposerFollowUpRecurrence?.Value ?? FollowUpRecurrence.None : FollowUpRecurrence.None,
            PropertyKind = ShowsPropertyFields ? ComposerProperty?.Dto.Kind : null,
            PropertyId = ShowsPropertyFields ? ComposerProperty?.Dto.PropertyId : null,
            PropertyName = ShowsPropertyFields ? ComposerProperty?.Dto.Name : null,
            ViewingFeedback = ShowsPropertyFields ? ComposerFeedback?.Value ?? ViewingFeedback.None : ViewingFeedback.None,
        };
        // Set for the duration of the call and cleared in finally, even when the call fails.
        IsSaving = true;
        try
        {
            if (_editingId is { } id)
            {
                // The id is set only when editing, which turns the save into an update.
                input.Id = id;
                await _interactions.UpdateInteractionAsync(input);
            }
            else
            {
                await _interactions.LogAsync(input);
            }
            // The composer is reset and closed only on success; after a failure its fields remain
            // for another try.
            ResetComposer();
            IsComposerOpen = false;
            await LoadTimelineAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Logging an activity for {PartyId}", _party.Id);
            // The exception message is used as a localizer key.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            IsSaving = false;
        }
    }

    private void ResetComposer()
    {
        _editingId = null;
        // Defaults are a Note, outbound, dated now, with an unticked follow-up already dated three
        // days ahead.
        ComposerType = InteractionType.Note;
        ComposerSubject = string.Empty;
        ComposerNotes = string.Empty;
        ComposerDirection = InteractionDirection.Outbound;
        ComposerOutcome = InteractionOutcome.None;
        ComposerOccurredAt = DateTime.Now;
        ComposerDurationMinutes = 0;
        ComposerHasFollowUp = false;
        // Reset on a Monday, the follow-up date is Thursday at midnight.
        ComposerFollowUpDate = DateTime.Now.Date.AddDays(3);
        ComposerFollowUpNote = string.Empty;
        ComposerFollowUpAssignee = null;
        ComposerFollowUpPriority = FollowUpPriority.Normal;
        ComposerFollowUpRecurrence = Recurrences.FirstOrDefault();
        ComposerProperty = null;
        ComposerFeedback = Feedbacks.FirstOrDefault();
    }

    private void EditInteraction(PartyInteractionModel entry)
    {
        // Entries that cannot be edited are ignored.
        if (entry is null || !entry.CanEdit)
            return;
        var d = entry.Dto;
        _editingId = d.Id;
        ComposerType = d.Type;
        ComposerSubject = d.Subject;
        ComposerNotes = d.Notes;
        ComposerDirection = d.Direction;
        ComposerOutcome = d.Outcome;
        ComposerOccurredAt = d.OccurredAt;
        ComposerDurationMinutes = d.DurationMinutes;
        // The follow-up box is ticked exactly when the entry has a follow-up date.
        ComposerHasFollowUp = d.FollowUpDate.HasValue;
        // Without a stored follow-up, the date takes the same placeholder as a reset, ready if the
        // box is ticked.
        ComposerFollowUpDate = d.FollowUpDate ?? DateTime.Now.Date.AddDays(3);
        ComposerFollowUpNote = d.FollowUpNote;
        // An assignee not in the user list leaves the picker empty.
        ComposerFollowUpAssignee = AssignableUsers.FirstOrDefault(u => u.Id == d.FollowUpAssignedToUserId);
        ComposerFollowUpPriority = d.FollowUpPriority;
        ComposerFollowUpRecurrence = Recurrences.FirstOrDefault(r => r.Value == d.FollowUpRecurrence);
        // A property no longer among the available ones leaves the picker empty.
        ComposerProperty = ViewableProperties.FirstOrDefault(p => p.Dto.PropertyId == d.PropertyId);
        ComposerFeedback = Feedbacks.FirstOrDefault(f => f.Value == d.ViewingFeedback);
        IsComposerOpen = true;
    }

    private async Task DeleteInteractionAsync(PartyInteractionModel entry)
    {
        if (entry is null || !entry.CanEdit)
            return;
        await RunAsync(async () => await _interactions.DeleteAsync(entry.Id));
    }

    private async Task CompleteFollowUpAsync(PartyInteractionModel entry)
    {
        // Only an existing follow-up that is still open can be completed.
        if (entry is null || !entry.HasFollowUp || entry.IsFollowUpCompleted)
            return;
        await RunAsync(async () => await _interactions.CompleteFollowUpAsync(entry.Id));
    }

    /// <summary>Runs a change, then reloads the header and the timeline; a failure is shown, not thrown.</summary>
    private async Task RunAsync(Func<Task> change)
    {
        try
        {
            await change();
            // The header is reloaded as well, since a change may alter the status or the owner.
            await LoadHeaderAsync();
            await LoadTimelineAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Activity change for {PartyId}", _party.Id);
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
