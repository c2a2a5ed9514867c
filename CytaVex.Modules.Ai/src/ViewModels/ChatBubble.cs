using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Text.RegularExpressions;
using Avalonia.Layout;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Ai;

namespace CytaVex.Modules.Ai.ViewModels;

/// <summary>
/// One message in the chat pane : the member's words or the assistant's answer, with the links,
/// tables, sources and notes that come with it.
/// </summary>
public sealed class ChatBubble : ViewModelBase
{
    /// <summary>
    /// Matches markers of the form [[kind:id|label]]: kind is lowercase letters and hyphens, id is
    /// exactly 36 hex-or-hyphen characters, and the label runs up to the first ']'.
    /// </summary>
    static readonly Regex LinkMarker = new(
        @"\[\[(?<kind>[a-z\-]+):(?<id>[0-9a-fA-F\-]{36})\|(?<label>[^\]]+)\]\]",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>Links the assistant offered, turned back into live markers by the display.</summary>
    public ObservableCollection<ChatLink> Links { get; } = new();

    /// <summary>Tables the assistant showed in this answer, each with its totals.</summary>
    public ObservableCollection<ChatTable> Tables { get; } = new();

    /// <summary>What was shared this turn, as name : value lines ; revealed on demand.</summary>
    public ObservableCollection<string> Shared { get; } = new();

    /// <summary>Whether what was shared is shown.</summary>
    [Reactive] public bool AreSharedFieldsVisible { get; private set; }

    /// <summary>Whether these are the member's words ; otherwise they carry the assistant's answer.</summary>
    public bool IsUser { get; }

    /// <summary>The text the pane displays, link markers replaced by their labels.</summary>
    [Reactive] public string Text { get; internal set; }

    /// <summary>Where an answer's figures came from, listed briefly under it ; empty when there are none.</summary>
    public string Sources { get; }

    /// <summary>Whether the pane has anything to show under a message.</summary>
    public bool HasSources => Sources.Length > 0;

    /// <summary>Where an answer was withheld, and through which layer ; empty when none was.</summary>
    public string Refusals { get; }

    /// <summary>The preamble above the folded group ; blank when nothing was shared.</summary>
    public string SharedLabel =>
        Shared.Count == 0 ? string.Empty : LanguageLocalizer.Instance["AiAssistantSharedFields"];

    /// <summary>Reveals or hides what was shared, so the group occupies a single line by default.</summary>
    public ReactiveCommand<Unit, bool> ToggleSharedCommand { get; }

    /// <summary>The file the member attached, named under its message.</summary>
    public string AttachmentName { get; }

    /// <summary>Whether a file is named under the message.</summary>
    public bool HasAttachment => AttachmentName.Length > 0;

    /// <summary>Whether the message carries any links, so the pane collapses them away when it carries none.</summary>
    [Reactive] public bool HasLinks { get; private set; }

    /// <summary>Aligns the message to its speaker's side.</summary>
    public HorizontalAlignment Alignment => IsUser ? HorizontalAlignment.Right : HorizontalAlignment.Left;
    /// <summary>
    /// User messages get a stronger tint, 0.16 against 0.07.
    /// </summary>
    public double BubbleOpacity => IsUser ? 0.16 : 0.07;
    public bool IsAssistant => !IsUser;

    /// <summary>Whether the answer calls for professional advice, so the suggestion under it stands out.</summary>
    public bool NeedsProfessionalAdvice { get; }

    /// <summary>Whether the assistant could not verify what was asked, because its databases were unavailable or out of reach ; the answer says so itself, the note only frames it.</summary>
    public bool WithoutTools { get; }

    /// <summary>Whether the exchange stopped before the assistant reached an answer.</summary>
    public bool Truncated { get; }

    /// <summary>Whether any note comes under the answer at all, to hold room for it only then.</summary>
    public bool HasNote => NeedsProfessionalAdvice || WithoutTools || Truncated;

    /// <summary>The agentic-mode card, when the assistant proposed an in-app action.</summary>
    public ChatActionCard Action { get; }

    /// <summary>Whether the bubble carries a card at all.</summary>
    public bool HasAction => Action != null;

    public ChatBubble(ChatThreadViewModel owner, AiMessage message, Guid? entryId = null)
    {
        // The card is built first and shares the thread and entry id, so its confirm or dismiss
        // can settle that entry.
        Action = message.PendingAction is { } pending ? new ChatActionCard(owner, pending, entryId) : null;
        IsUser = message.Speaker == AiSpeaker.Member;
        Text = Strip(message.Text);
        // An empty source list joins to an empty string, which makes HasSources false.
        Sources = string.Join(" · ", message.Sources);
        NeedsProfessionalAdvice = message.NeedsProfessionalAdvice;
        // The no-tools note is shown only under an answer that has text; an empty message carries
        // no note.
        WithoutTools = message.WithoutTools && message.Text.Length > 0;
        Truncated = message.Truncated;
        // Refusals are joined with the same separator and wrapped in a localized format only when
        // at least one exists.
        Refusals = message.Refusals.Count == 0
            ? string.Empty
            : string.Format(LanguageLocalizer.Instance["AiAnswerRefusedFormat"], string.Join(" · ", message.Refusals));
        // Null becomes empty so HasAttachment can test the length.
        AttachmentName = message.AttachmentName ?? string.Empty;
        foreach (var table in message.Tables)
            Tables.Add(new ChatTable(table));
        ToggleSharedCommand = ReactiveCommand.Create<bool>(() => AreSharedFieldsVisible = !AreSharedFieldsVisible);
    }

    /// <summary>
    /// This constructor takes a ready-made card, or none, instead of building one from a message.
    /// </summary>
    public ChatBubble(ChatThreadViewModel owner, bool isUser, string text,
        string sources = null, string attachmentName = null, IReadOnlyDictionary<string, string> shared = null,
        ChatActionCard card = null)
    {
        IsUser = isUser;
        Text = Strip(text);
        // Null sources and attachment become empty strings, keeping the Has* checks free of null
        // tests.
        Sources = sources ?? string.Empty;
        Refusals = string.Empty;
        AttachmentName = attachmentName ?? string.Empty;
        Action = card;
        // Each shared pair becomes one "name : value" line. A null map leaves Shared empty, so
        // SharedLabel is blank.
        if (shared != null)
            foreach (var (name, value) in shared)
                Shared.Add($"{name} : {value}");
        ToggleSharedCommand = ReactiveCommand.Create<bool>(() => AreSharedFieldsVisible = !AreSharedFieldsVisible);
    }

    string Strip(string text)
    {
        // Only markers whose id parses as a Guid become links. A 36-character run of hyphens alone
        // matches the pattern but is skipped here.
        foreach (Match match in LinkMarker.Matches(text))
            if (Guid.TryParse(match.Groups["id"].Value, out var id))
                Links.Add(new ChatLink(match.Groups["label"].Value, new EntityRef(match.Groups["kind"].Value, id)));

        // Every matching marker is replaced by its label, including those skipped above, so the
        // member never sees raw marker syntax.
        var stripped = LinkMarker.Replace(text, match => match.Groups["label"].Value);
        // Links is filled only here, and HasLinks is set once from it, since the collection itself
        // is not observed for this flag.
        HasLinks = Links.Count > 0;
        return stripped;
    }
}
