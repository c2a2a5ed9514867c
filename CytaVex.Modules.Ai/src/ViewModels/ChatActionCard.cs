using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Domain;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Ai.ViewModels;

/// <summary>
/// One proposed, or settled, in-app action shown in the chat.
/// Its state drives every line: <see cref="ChatActionState.Proposed"/> brings the confirmation,
/// <see cref="ChatActionState.Running"/> a brief pending state, <see cref="ChatActionState.Settled"/>
/// the calm outcome, <see cref="ChatActionState.Unavailable"/> a read-only note.
/// </summary>
public sealed class ChatActionCard : ViewModelBase
{
    private readonly ChatThreadViewModel _owner;
    private readonly AiPendingAction _action;
    private readonly Guid? _entryId;

    /// <summary>Wires a proposed action ; the confirmation calls its <see cref="AiPendingAction.ExecuteAsync"/>.</summary>
    public ChatActionCard(ChatThreadViewModel owner, AiPendingAction action, Guid? entryId)
    {
        _owner = owner;
        _action = action;
        _entryId = entryId;

        Summary = action.Summary;
        Destination = action.Target.Path;
        // The format takes the destination path; whether the action opens a screen or writes picks
        // which phrasing is used.
        LeadText = string.Format(
            LanguageLocalizer.Instance[action.Target.OpensAScreen ? "AiActionOpensFormat" : "AiActionWritesFormat"],
            action.Target.Path);
        // A screen-opening action borrows its target's button label; a writing one gets the
        // generic confirm label.
        ConfirmText = action.Target.OpensAScreen
            ? action.Target.Button
            : LanguageLocalizer.Instance["AiActionConfirm"];

        foreach (var field in action.Transmitted)
            Transmitted.Add($"{field.Name} : {field.Value}");
        // Stays empty when nothing is carried, hiding the disclosure; three fields pass 3 into the
        // format.
        TransmittedLabel = Transmitted.Count == 0
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance["AiActionTransmittedFormat"], Transmitted.Count);

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync);
        DismissCommand = ReactiveCommand.CreateFromTask(DismissAsync);
        // The command's result is the new visibility, so observers receive true when the fields
        // are revealed.
        ToggleTransmittedCommand = ReactiveCommand.Create<bool>(() => AreFieldsVisible = !AreFieldsVisible);

        Watch();
    }

    /// <summary>Wires a card that proposes nothing, with the reason why.</summary>
    public ChatActionCard(ChatThreadViewModel owner, string summary, string reason)
    {
        _owner = owner;

        Summary = summary;
        Destination = string.Empty;
        LeadText = string.Empty;
        ConfirmText = string.Empty;
        TransmittedLabel = string.Empty;
        UnavailableNote = string.Format(LanguageLocalizer.Instance["AiActionUnavailableFormat"], reason);
        // Set before Watch subscribes; WhenAnyValue emits the current value on subscription, so
        // the derived flags are raised for this initial state too.
        State = ChatActionState.Unavailable;

        // Inert commands keep every binding non-null on a card that can do nothing.
        ConfirmCommand = ReactiveCommand.Create(() => { });
        DismissCommand = ReactiveCommand.Create(() => { });
        ToggleTransmittedCommand = ReactiveCommand.Create<bool>(() => AreFieldsVisible = !AreFieldsVisible);

        Watch();
    }

    /// <summary>
    /// The Is* flags are computed from State and raise no change of their own, so every State
    /// change re-raises all four.
    /// </summary>
    void Watch()
    {
        this.WhenAnyValue(card => card.State).Subscribe(_ =>
        {
            this.RaisePropertyChanged(nameof(IsProposed));
            this.RaisePropertyChanged(nameof(IsRunning));
            this.RaisePropertyChanged(nameof(IsSettled));
            this.RaisePropertyChanged(nameof(IsLive));
        });
    }

    /// <summary>Where the card sits in its cycle ; nothing else changes between two states.</summary>
    [Reactive] public ChatActionState State { get; private set; }

    /// <summary>Whether the card waits for the user's answer.</summary>
    public bool IsProposed => State == ChatActionState.Proposed;

    /// <summary>Drawn for a beat while the action runs, often too short to notice.</summary>
    public bool IsRunning => State == ChatActionState.Running;

    /// <summary>Done ; the chip and the destination stay, the confirmation goes.</summary>
    public bool IsSettled => State == ChatActionState.Settled;

    /// <summary>Whether the card still awaits or runs its action.</summary>
    public bool IsLive => State is ChatActionState.Proposed or ChatActionState.Running;

    /// <summary>What is about to be done, in one calm line.</summary>
    public string Summary { get; }

    /// <summary>The destination, shown whether or not its button is clickable.</summary>
    public string Destination { get; }

    /// <summary>One-line preamble ; cleared once the action settles.</summary>
    [Reactive] public string LeadText { get; private set; }

    /// <summary>Label of the confirmation button (the destination's own when it exists).</summary>
    public string ConfirmText { get; }

    /// <summary>Field names : values the action carries.</summary>
    public ObservableCollection<string> Transmitted { get; } = new();

    /// <summary>Count of transmitted fields, rendered as a disclosure label.</summary>
    public string TransmittedLabel { get; }

    /// <summary>Whether the transmitted fields are shown.</summary>
    [Reactive] public bool AreFieldsVisible { get; private set; }

    /// <summary>The chip shown once the action settled ; empty until then.</summary>
    [Reactive] public string SettledChip { get; private set; } = string.Empty;

    /// <summary>Destination and time of the trace when it settled.</summary>
    [Reactive] public string SettledText { get; private set; } = string.Empty;

    /// <summary>Why the card does nothing any longer ; empty while it proposes something.</summary>
    [Reactive] public string UnavailableNote { get; private set; } = string.Empty;

    /// <summary>The record an action opened, clickable afterwards (an in-app one, not a URL).</summary>
    [Reactive] public ChatLink Record { get; private set; }

    /// <summary>
    /// Carries out the proposed action, then writes the outcome as a trace. The card is calm while
    /// it runs ; when the target panel is busy the action does nothing and says so.
    /// </summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ConfirmCommand { get; }

    /// <summary>Declines the action ; nothing is carried out.</summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DismissCommand { get; }

    /// <summary>Reveals or folds the transmitted fields, so they are checkable before committing.</summary>
    public ReactiveCommand<System.Reactive.Unit, bool> ToggleTransmittedCommand { get; }

    async Task ConfirmAsync()
    {
        // The unavailable-card constructor leaves _action null, so this guard makes confirming it
        // a no-op. The state check turns a second click, or a click after dismissal, into a no-op
        // as well.
        if (_action == null || State != ChatActionState.Proposed)
            return;

        // This check comes before the card enters Running, so a busy panel never shows a pending
        // state. The card goes straight to Unavailable and offers no further confirmation.
        if (_action.Target.OpensAScreen && !SlidingContentService.Instance.CanOpen)
        {
            // the panel is busy ; do nothing and say so
            UnavailableNote = string.Format(LanguageLocalizer.Instance["AiActionUnavailableFormat"],
                LanguageLocalizer.Instance["AiActionPanelBusy"]);
            LeadText = string.Empty;
            State = ChatActionState.Unavailable;
            return;
        }

        // Set before the first await, so a repeated confirm hits the state guard above while the
        // action is still executing.
        State = ChatActionState.Running;
        var executed = false;

        try
        {
            // the action acts for the assistant, not for the person ; the audit trail says so.
            string done;
            // Only ExecuteAsync runs inside the assistant audit origin; the scope closes before
            // settling and tracing.
            using (AuditOrigin.Through("assistant"))
                done = await _action.ExecuteAsync();
            executed = true;
            // Settling comes before the trace, so the trace is only written once the card and the
            // owner have both recorded the outcome. An exception from either one lands in the
            // catch below.
            await SettleAsync(done);
            _owner.Trace(new AssistantActionConfirmedEvent(_action.Summary, done, _action.TraceClientId));
        }
        catch (Exception error)
        {
            // Falls back to Proposed only when the action itself failed, so the member can confirm
            // again after the failure message is appended.
            if (!executed)
                State = ChatActionState.Proposed;
            await _owner.AppendAsync(false,
                string.Format(LanguageLocalizer.Instance["AiActionFailedFormat"], error.Message));
        }
    }

    async Task SettleAsync(string done)
    {
        SettledChip = LanguageLocalizer.Instance[_action.Target.OpensAScreen ? "AiActionSettledOpened" : "AiActionSettledDone"];
        // Local wall-clock time in 24-hour form, e.g. "Clients · 14:05".
        SettledText = $"{Destination} · {DateTime.Now:HH:mm}";
        LeadText = string.Empty;

        // A record link appears only when the action carries a client id; otherwise Record stays
        // null.
        if (_action.TraceClientId is { } id)
            Record = new ChatLink(LanguageLocalizer.Instance["AiActionOpenRecord"], new EntityRef("client", id));

        // The chip, text and link are filled before the state flips, so views reacting to
        // IsSettled find them ready.
        State = ChatActionState.Settled;
        await _owner.RecordAsync(done);
        await _owner.SettleAsync(_entryId);
    }

    async Task DismissAsync()
    {
        UnavailableNote = string.Format(LanguageLocalizer.Instance["AiActionUnavailableFormat"],
            LanguageLocalizer.Instance["AiActionDismissed"]);
        // The preamble is cleared along with the state change, as on the other exits from
        // Proposed.
        LeadText = string.Empty;
        State = ChatActionState.Unavailable;
        await _owner.SettleAsync(_entryId);
    }
}
