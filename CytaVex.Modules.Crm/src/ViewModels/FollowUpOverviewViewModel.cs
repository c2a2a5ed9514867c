/*
 * Drives the side panel that shows one follow-up. It starts from the DTO in its context, lazily
 * refreshes it from the interaction service, and exposes display text, chip colour keys and
 * permission flags computed from that DTO. Each action command (complete, snooze, edit, delete,
 * message, open party) first checks its permission flag, then calls a service or opens another
 * panel, and finally reloads or closes this panel. ReloadAsync writes fresh values into the
 * FollowUp object in place, so RaiseRecordState must run after it to notify the view of every
 * derived property. IsGone marks a follow-up whose interaction or due date no longer exists.
 */
using System;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Helpers;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

public class FollowUpOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
{
    /// <summary>
    /// Time of day given to snoozed follow-ups: 09:00.
    /// </summary>
    private static readonly TimeSpan DefaultFollowUpTime = new(9, 0, 0);

    private readonly IPartyInteractionAppService _interactions;
    private readonly IPaymentReminderService _reminders;
    private readonly IEntityUi _entityUi;

    /// <summary>
    /// Empêche qu'un re-clic rapide ne rouvre le panneau.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// Replacing FollowUp raises a change for it, but the derived properties below read its fields
    /// and are refreshed only through RaiseRecordState.
    /// </summary>
    [Reactive] public FollowUpDto FollowUp { get; set; }
    /// <summary>
    /// Set when a reload finds no interaction or no follow-up date. HasFollowUp is its inverse, and
    /// the actions gated on HasFollowUp follow it.
    /// </summary>
    [Reactive] public bool IsGone { get; set; }
    public bool HasFollowUp => !IsGone;

    public FollowUpOverviewViewModel(
        IPartyInteractionAppService interactions,
        IPaymentReminderService reminders,
        IEntityUi entityUi,
        FollowUpOverviewContext context)
    {
        _interactions = interactions;
        _reminders = reminders;
        _entityUi = entityUi;
        FollowUp = context.FollowUp;

        // Ferme le panneau de droite.
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<FollowUpOverviewViewModel>(null));

        OpenPartyCommand = ReactiveCommand.CreateFromTask(OpenPartyAsync);
        EditCommand = ReactiveCommand.CreateFromTask(EditAsync);
        CompleteCommand = ReactiveCommand.CreateFromTask(CompleteAsync);
        WhatsAppCommand = ReactiveCommand.CreateFromTask(() => MessageAsync(whatsApp: true));
        SmsCommand = ReactiveCommand.CreateFromTask(() => MessageAsync(whatsApp: false));
        // The command parameter goes through Convert.ToInt32, so a view may bind a string such as
        // "3" or a number; it becomes the count of days to push the due date.
        SnoozeCommand = ReactiveCommand.CreateFromTask<object>(days => SnoozeAsync(Convert.ToInt32(days)));
        DeleteCommand = ReactiveCommand.CreateFromTask(DeleteAsync);

        // Starts the lazy load, which reaches ReloadAsync through OnLoadAsync.
        BeginLoading();
    }

    #region EntityPage

    /// <summary>
    /// Built from the interaction id under the type key "followup".
    /// </summary>
    public EntityRef EntityRef => new("followup", FollowUp.InteractionId);

    public string EntityDisplayName => Title;

    #endregion

    public string Title => LanguageLocalizer.Instance["FollowUp"] + " · " + FollowUp.PartyName;

    public string Subtitle => LanguageLocalizer.Instance["DueDate"] + " : " + DueText;

    public string PartyName => FollowUp.PartyName;

    public string PartyLabel => LanguageLocalizer.Instance[FollowUp.PartyType == PartyType.Supplier ? "Supplier" : "Client"];

    public string? Phone => FollowUp.PartyPhone;

    public bool HasPhone => !string.IsNullOrWhiteSpace(FollowUp.PartyPhone);

    public string? Note => FollowUp.Note;

    public bool HasNote => !string.IsNullOrWhiteSpace(FollowUp.Note);

    public string DueText => FollowUp.DueDate.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    public bool IsCompleted => FollowUp.IsCompleted;

    public bool IsOverdue => FollowUp.IsOverdue;

    /// <summary>
    /// Completed takes precedence over overdue, so a finished follow-up shows as done even if its
    /// date is past; StateBrushKey follows the same order.
    /// </summary>
    public string StateLabel => LanguageLocalizer.Instance[IsCompleted ? "FollowUpStateDone"
        : IsOverdue ? "FollowUpStateOverdue" : "FollowUpStateOpen"];

    public string StateBrushKey => IsCompleted ? "GreenBrush"
        : IsOverdue ? "RedBrush" : "BlueBrush";

    /// <summary>
    /// Background and foreground keys are both derived from the single state brush key, which keeps
    /// the chip colours in step with the state.
    /// </summary>
    public string StateBgKey => ChipPalette.Soft(StateBrushKey);

    public string StateFgKey => ChipPalette.Strong(StateBrushKey);

    /// <summary>
    /// The name of the priority enum value is used directly as the localization key.
    /// </summary>
    public string PriorityLabel => LanguageLocalizer.Instance[FollowUp.Priority.ToString()];

    /// <summary>
    /// Normal priority shows no chip; for other values the chip is gold for High and gray
    /// otherwise.
    /// </summary>
    public bool HasPriorityChip => FollowUp.Priority != FollowUpPriority.Normal;

    public string PriorityBrushKey => FollowUp.Priority == FollowUpPriority.High
        ? "GoldBrush" : "GrayBrush";

    public string PriorityBgKey => ChipPalette.Soft(PriorityBrushKey);

    public string PriorityFgKey => ChipPalette.Strong(PriorityBrushKey);

    public bool IsRecurring => FollowUp.Recurrence != FollowUpRecurrence.None;

    /// <summary>
    /// The key is "Repeat" followed by the recurrence value's name, so a value named X looks up
    /// RepeatX.
    /// </summary>
    public string RecurrenceLabel => LanguageLocalizer.Instance["Repeat" + FollowUp.Recurrence];

    public string SourceLabel => LanguageLocalizer.Instance[FollowUpSource.KeyOf(FollowUp)];

    public bool IsSystemGenerated => FollowUp.IsSystemGenerated;

    /// <summary>
    /// System-generated follow-ups can still be completed or snoozed, but not edited.
    /// </summary>
    public bool CanEdit => !IsSystemGenerated && !IsCompleted;

    public bool CanComplete => !IsCompleted;

    /// <summary>
    /// Messaging needs a live follow-up, a client party and a non-blank phone; the phone check is
    /// what lets MessageAsync use Phone without a null test.
    /// </summary>
    public bool CanMessage => HasFollowUp && FollowUp.PartyType == PartyType.Client && HasPhone;

    /// <summary>
    /// The lead (primary) action is Complete while the follow-up is open; once it is done this is
    /// null, which also clears HasLead and LeadText.
    /// </summary>
    public ICommand? LeadCommand => CanComplete ? CompleteCommand : null;

    public string LeadText => CanComplete
        ? LanguageLocalizer.Instance["MarkDone"]
        : string.Empty;

    public bool HasLead => LeadCommand != null;

    public bool HasOverflow => HasFollowUp;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenPartyCommand { get; }
    public ReactiveCommand<Unit, Unit> EditCommand { get; }
    public ReactiveCommand<Unit, Unit> CompleteCommand { get; }
    public ReactiveCommand<Unit, Unit> WhatsAppCommand { get; }
    public ReactiveCommand<Unit, Unit> SmsCommand { get; }
    public ReactiveCommand<object, Unit> SnoozeCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

    protected override Task OnLoadAsync() => ReloadAsync();

    private async Task ReloadAsync()
    {
        ClearLoadError();
        try
        {
            // Loaded(false) before the fetch and Loaded(true) in finally bracket the busy state,
            // even when the call throws.
            Loaded(false);
            var interaction = await _interactions.GetInteractionAsync(FollowUp.InteractionId);
            // A missing interaction, or one without a follow-up date, switches the panel to its
            // gone state instead of raising an error.
            if (interaction is not { FollowUpDate: { } due })
            {
                IsGone = true;
                RaiseRecordState();
                return;
            }

            // These fields are written into the existing FollowUp object, so no change
            // notification fires for them until RaiseRecordState.
            FollowUp.DueDate = due;
            FollowUp.Note = interaction.FollowUpNote ?? string.Empty;
            FollowUp.Priority = interaction.FollowUpPriority;
            FollowUp.Recurrence = interaction.FollowUpRecurrence;
            FollowUp.IsSystemGenerated = interaction.IsSystemGenerated;

            FollowUp.IsCompleted = interaction.IsFollowUpCompleted;
            // Overdue compares calendar days only: a due time earlier today is not overdue, while
            // an open follow-up due yesterday is.
            FollowUp.IsOverdue = !interaction.IsFollowUpCompleted && due.Date < DateTime.Now.Date;

            IsGone = false;
            RaiseRecordState();
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            Loaded(true);
        }
    }

    private async Task OpenPartyAsync()
    {
        var entityType = FollowUp.PartyType == PartyType.Supplier ? "supplier" : "client";
        // The party type picks the entity key, and nothing opens when the entity UI refuses that
        // type.
        if (!_entityUi.CanOpen(entityType))
            return;

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef(entityType, FollowUp.PartyId));
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message, MessageSeverity.Error);
        }
    }

    /// <summary>
    /// Une seule instance à la fois.
    /// </summary>
    private async Task EditAsync()
    {
        if (!CanEdit) return;

        // WaitAsync(0) does not wait: if an editor opened by an earlier click still holds the
        // lock, this click is dropped rather than queued.
        if (!await _navigationLock.WaitAsync(0))
            return;

        try
        {
            // The editor is created through the service provider with a context that wraps the
            // current FollowUp.
            var editor = (AddEditFollowUpViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditFollowUpViewModel), new object[] { new FollowUpEditorContext(FollowUp) });
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditFollowUpViewModel>(
                editor, false, false, true, true);

            // A null result from the editor panel skips the reload.
            if (result is null) return;

            await ReloadAsync();
        }
        finally
        {
            // Released in finally so that a failure while editing cannot block later edits.
            _navigationLock.Release();
        }
    }

    private async Task CompleteAsync()
    {
        if (!CanComplete)
            return;

        try
        {
            // The service call comes first; on error the message is shown and the panel keeps its
            // current data.
            await _interactions.CompleteFollowUpAsync(FollowUp.InteractionId);
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message, MessageSeverity.Error);
        }
    }

    private async Task SnoozeAsync(int days)
    {
        if (!CanComplete)
            return;

        try
        {
            // The new due date is today's date plus the given days at 09:00, regardless of the old
            // due date; for example, days = 1 gives tomorrow at 09:00.
            await _interactions.RescheduleFollowUpAsync(FollowUp.InteractionId, DateTime.Now.Date.AddDays(days).Add(DefaultFollowUpTime));
            await ReloadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message, MessageSeverity.Error);
        }
    }

    private async Task MessageAsync(bool whatsApp)
    {
        if (!CanMessage)
            return;

        try
        {
            // A null draft becomes an empty string, so the link still opens, just without
            // prefilled text.
            var draft = await _reminders.ComposeForClientAsync(FollowUp.PartyId) ?? string.Empty;
            UrlUtils.OpenUrl(whatsApp ? ReminderMessage.WhatsAppLink(Phone!, draft) : ReminderMessage.SmsLink(Phone!, draft));
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message, MessageSeverity.Error);
        }
    }

    private async Task DeleteAsync()
    {
        if (!HasFollowUp)
            return;

        // The prompt names the party, and the cancel call is handed over as a callback rather than
        // awaited here.
        var deleted = await ConfirmedDeletion.AskAsync(
            string.Format(LanguageLocalizer.Instance["FollowUpDeleteConfirmFormat"], FollowUp.PartyName),
            () => _interactions.CancelFollowUpAsync(FollowUp.InteractionId));

        // The panel closes only when AskAsync reports true.
        if (deleted)
            SlidingContentService.Instance.CloseSlidingContent<FollowUpOverviewViewModel>(null);
    }

    /// <summary>
    /// Every property derived from FollowUp or IsGone must be listed here; any property left out
    /// keeps showing stale values after a reload.
    /// </summary>
    private void RaiseRecordState()
    {
        foreach (var name in new[]
                 {
                     nameof(HasFollowUp), nameof(Title), nameof(Subtitle), nameof(EntityRef), nameof(EntityDisplayName),
                     nameof(PartyName), nameof(PartyLabel), nameof(Phone), nameof(HasPhone),
                     nameof(Note), nameof(HasNote), nameof(DueText), nameof(IsCompleted), nameof(IsOverdue),
                     nameof(StateLabel), nameof(StateBrushKey), nameof(StateBgKey), nameof(StateFgKey),
                     nameof(PriorityLabel), nameof(HasPriorityChip), nameof(PriorityBrushKey), nameof(PriorityBgKey), nameof(PriorityFgKey),
                     nameof(IsRecurring), nameof(RecurrenceLabel), nameof(SourceLabel), nameof(IsSystemGenerated),
                     nameof(CanEdit), nameof(CanComplete), nameof(CanMessage),
                     nameof(LeadCommand), nameof(LeadText), nameof(HasLead), nameof(HasOverflow)
                 })
        {
            this.RaisePropertyChanged(name);
        }
    }
}
