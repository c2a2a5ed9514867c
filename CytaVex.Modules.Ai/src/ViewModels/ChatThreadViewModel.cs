using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Controls.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Ai;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Ai.ViewModels;

/// <summary>
/// Le fil de discussion. <p/>
/// <b>Une seule instance pour l'application</b> : vider la conversation ne vide que le fil à l'écran —
/// l'historique reste entre deux sessions.
/// </summary>
public class ChatThreadViewModel : ViewModelBase
{
    /// <summary>Taille maximale d'un document joint.</summary>
    public const long AttachmentSizeLimit = 20 * 1024 * 1024;

    /// <summary>Formats de documents que l'assistant accepte de lire.</summary>
    public static readonly IReadOnlyDictionary<string, string> MediaTypes =
        new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            [".pdf"] = "application/pdf",
            [".jpg"] = "image/jpeg",
            [".jpeg"] = "image/jpeg",
            [".png"] = "image/png",
        };

    /// <summary>L'instance partagée de la vue.</summary>
    public static ChatThreadViewModel Current { get; } = new();

    private AiConversationEngine? _engine;
    private IAiChatHistory? _history;
    private CytaVex.Files.IFilesService? _files;
    private AiGate? _gate;
    private readonly bool _resolveLazily;
    private int _attachedViews;
    private readonly DispatcherTimer _elapsed;
    private readonly Stopwatch _since = new();
    private AiRecordRef? _record;

    /// <summary>Levé quand une question s'achève.</summary>
    public event System.Action? Changed;

    /// <summary>Levé quand la réponse en cours s'allonge.</summary>
    public event System.Action? Grew;

    /// <summary>Un de plus ou de moins de vue attachée : à la discussion d'en juger.</summary>
    public void ViewAttached()
    {
        // The view count decides in AskAsync whether a finished answer raises a system
        // notification. Each attach also refreshes availability and suggestions.
        System.Threading.Interlocked.Increment(ref _attachedViews);
        RefreshAvailability();
        RefreshSuggestions();
    }

    public void ViewDetached()
    {
        System.Threading.Interlocked.Decrement(ref _attachedViews);
    }

    public ChatThreadViewModel(
        AiConversationEngine? engine = null,
        IAiChatHistory? history = null,
        CytaVex.Files.IFilesService? files = null,
        AiGate? gate = null)
    {
        _engine = engine;
        _history = history;
        _files = files;
        _gate = gate;
        // Lazy resolution is on only when neither engine nor history is passed. If either is
        // given, Engine, History and Files stay as passed and may stay null. Gate always falls
        // back to AiRuntime.Gate.
        _resolveLazily = engine is null && history is null;

        // A blank question can still be sent when a document is attached. Any non-empty
        // UnavailableReason blocks sending.
        var canSend = this.WhenAnyValue(
            vm => vm.Question, vm => vm.IsGenerating, vm => vm.HasAttachment,
            vm => vm.UnavailableReason,
            (question, generating, attached, unavailable)
                => (!string.IsNullOrWhiteSpace(question) || attached)
                   && !generating && unavailable.Length == 0);
        SendCommand = ReactiveCommand.CreateFromTask(SendAsync, canSend);
        StopCommand = ReactiveCommand.Create(() => Engine?.Stop());
        AttachCommand = ReactiveCommand.CreateFromTask(async () => { await PickAttachmentAsync(); });
        ClearAttachmentCommand = ReactiveCommand.Create(() => { Attachment = null; });
        DetachRecordCommand = ReactiveCommand.Create(Detach);

        this.WhenAnyValue(vm => vm.Attachment)
            .Subscribe(attachment =>
            {
                HasAttachment = attachment is not null;
                AttachmentName = attachment?.Name ?? string.Empty;
            });
        // A bubble more (or one replaced by its final answer) grows the thread too: the view scrolls.
        Bubbles.CollectionChanged += (_, _) =>
        {
            HasBubbles = Bubbles.Count > 0;
            Grew?.Invoke();
        };
        // The generic suggestions are filled in before any view is attached.
        Generic();

        AskSuggestionCommand = ReactiveCommand.CreateFromTask<string>(async suggestion =>
        {
            // This command has no canExecute, so this check is what keeps a suggestion from
            // starting a second question while one is running.
            if (IsGenerating)
                return;
            Question = suggestion;
            await SendAsync();
        });

        // The timer runs only between Start and Stop in SendAsync.
        _elapsed = new DispatcherTimer { Interval = System.TimeSpan.FromSeconds(1) };
        _elapsed.Tick += (_, _) => ShowElapsed();
    }

    // ---------------------------------------------------------------
    // Fiche suivie par l'assistant
    // ---------------------------------------------------------------

    /// <summary>Les questions proposées à l'arrivée.</summary>
    public ObservableCollection<string> Suggestions { get; } = [];

    private void Generic()
    {
        Suggestions.Clear();
        Suggestions.Add(LanguageLocalizer.Instance["AiChatSuggestionLeave"]);
        Suggestions.Add(LanguageLocalizer.Instance["AiChatSuggestionPipeline"]);
        Suggestions.Add(LanguageLocalizer.Instance["AiChatSuggestionDocument"]);
    }

    /// <summary>Le titre de la fiche dont l'assistant parle.</summary>
    [Reactive] public string RecordTitle { get; private set; } = string.Empty;

    /// <summary>Le métier de la fiche, quand un outil de cet assistant sait répondre à son genre.</summary>
    [Reactive] public string RecordDomain { get; private set; } = string.Empty;

    /// <summary>Le lien vers la fiche, quand l'écran hôte sait l'ouvrir.</summary>
    [Reactive] public ChatLink? RecordLink { get; private set; }

    /// <summary>
    /// Le titre de l'écran vide : il nomme la fiche suivie, s'il y en a une.
    /// </summary>
    [Reactive] public string EmptyTitle { get; private set; } = LanguageLocalizer.Instance["AiChatEmptyTitle"];

    /// <summary>
    /// Place la conversation sous la charge d'une fiche.
    /// </summary>
    public void Talk(AiRecordRef record)
    {
        this._record = record;
        RecordTitle = record.Title;
        // Domain and link are cleared here and recomputed by RefreshSuggestions for the new
        // record.
        RecordDomain = string.Empty;
        RecordLink = null;
        RefreshSuggestions();
    }

    /// <summary>Délie la conversation de la fiche suivie, et retrouve les questions d'accueil.</summary>
    public void Detach()
    {
        _record = null;
        RecordTitle = string.Empty;
        RecordDomain = string.Empty;
        RecordLink = null;
        RefreshSuggestions();
    }

    /// <summary>
    /// Recalcule les questions proposées selon la fiche suivie ou l'écran ouvert.
    /// </summary>
    public void RefreshSuggestions()
    {
        // The record's kind wins over the open screen's. With neither, no domain is looked up.
        var kind = _record?.Kind ?? AiOpenScreen.Instance.Current?.Item1;
        var domain = kind is null ? null : Engine?.Toolbox?.Domains.FirstOrDefault(candidate => candidate.Covers(kind));

        if (_record is not null)
        {
            // Title case follows the localizer's culture.
            RecordDomain = domain is null ? string.Empty : Title(domain.Name);
            // The link is worked out once per record. Talk and Detach reset it to null so that a
            // new record recomputes it.
            RecordLink ??= CanOpen(_record.Kind) ? new ChatLink(_record.Title, new EntityRef(_record.Kind, _record.Id)) : null;
        }
        EmptyTitle = _record is not null
            ? string.Format(LanguageLocalizer.Instance["AiChatEmptyTitleRecordFormat"], _record.Title)
            : LanguageLocalizer.Instance["AiChatEmptyTitle"];

        var questions = domain?.Questions;
        if (questions is null || questions.Count == 0)
        {
            // The generic list is refilled only when it is not already shown. The check compares
            // the first entry only.
            if (Suggestions.Count == 0
                || Suggestions[0] != LanguageLocalizer.Instance["AiChatSuggestionLeave"])
                Generic();
            return;
        }

        Suggestions.Clear();
        foreach (var question in questions)
            Suggestions.Add(question);
    }

    /// <summary>Met un nom de métier en casse de titre.</summary>
    private static string Title(string domain)
        => LanguageLocalizer.Instance.Culture.TextInfo.ToTitleCase(domain);

    /// <summary>Vrai si l'écran hôte sait ouvrir la fiche — le service peut être absent.</summary>
    private static bool CanOpen(string kind)
    {
        try
        {
            // Any failure to resolve or ask the service counts as "cannot open".
            return ApplicationServiceProvider.ResolveService<IEntityUi>().CanOpen(kind);
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Donne au moteur le contexte de la fiche suivie, ou à défaut de l'écran ouvert, avant
    /// chaque question. Les champs de la fiche ne sont transmis qu'avec le consentement de l'utilisateur.
    /// </summary>
    private async Task PrimeContextAsync()
    {
        var engine = Engine;
        if (engine is null)
            return;

        AiOpenScreen screen = AiOpenScreen.Instance;
        string kind;
        System.Guid id;
        // A followed record takes precedence over the open screen.
        if (_record is AiRecordRef record)
        {
            kind = record.Kind;
            id = record.Id;
        }
        else if (screen.Current is var (openKind, openId))
        {
            kind = openKind;
            id = openId;
        }
        else
        {
            return;
        }
        // An empty kind leaves the engine's previous context untouched.
        if (kind.Length == 0)
            return;

        var domain = engine.Toolbox?.Domains.FirstOrDefault(candidate => candidate.Covers(kind));
        var fields = new Dictionary<string, string>();
        // Record fields are read only when the sharing level is My and the screen supplies a
        // provider. In every other case, and when the provider throws, the context carries no
        // fields.
        if (AiRuntime.Consent() is { SharingLevel: AiSharingLevel.My } && screen.Fields is { } provider)
        {
            try
            {
                fields = new Dictionary<string, string>(
                    await provider(kind, id, System.Threading.CancellationToken.None));
            }
            catch (System.Exception exception)
            {
                AppLog.Warning(exception, "Contexte de la fiche suivie par l'assistant");
            }
        }

        // With no domain covering the kind, the raw kind is sent as the context name.
        engine.Context = new AiScreenContext(domain?.Name ?? kind, fields);

        // This runs after the screen has been read. While a record is followed, the open screen is
        // dropped.
        if (_record is not null)
            screen.Forget();
    }

    // ---------------------------------------------------------------
    // Disponibilité
    // ---------------------------------------------------------------

    /// <summary>
    /// Ce qui empêche d'utiliser l'assistant maintenant — vide quand rien ne fait obstacle. <p/>
    /// Ce n'est pas un simple message : le bouton d'envoi s'y tient.
    /// </summary>
    [Reactive] public string UnavailableReason { get; private set; } = string.Empty;

    /// <summary>
    /// Met à jour le motif d'indisponibilité, pour l'afficher dès l'arrivée plutôt qu'à
    /// l'échec de la première question.
    /// </summary>
    public void RefreshAvailability()
    {
        var gate = Gate;
        // Only the Silent availability makes the assistant unavailable.
        UnavailableReason = gate?.Availability == AiAvailability.Silent
            ? LanguageLocalizer.Instance["AiEngineSilent"]
            : string.Empty;
    }

    public ReactiveCommand<string, Unit> AskSuggestionCommand { get; }

    private AiConversationEngine? Engine
        => _engine ??= _resolveLazily ? AiRuntime.NewEngine() : null; // nouveau moteur — pas le partagé de la barre

    private IAiChatHistory? History => _history ??= _resolveLazily ? AiRuntime.History() : null;

    private CytaVex.Files.IFilesService? Files => _files ??= _resolveLazily ? AiRuntime.Files() : null;

    private AiGate? Gate => _gate ??= AiRuntime.Gate;
    [Reactive] public System.Guid? SessionId { get; private set; } // null si l'historique n'est pas câblé — la discussion vit alors en mémoire

    [Reactive] public string Question { get; set; } = string.Empty;
    [Reactive] public bool IsGenerating { get; private set; }

    /// <summary>
    /// ▶ envoyer passe en disabled pendant qu'une question tourne ; ■ arrêter reste toujours disponible.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SendCommand { get; }
    public ReactiveCommand<Unit, Unit> StopCommand { get; }
    public ReactiveCommand<Unit, Unit> AttachCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearAttachmentCommand { get; }
    public ReactiveCommand<Unit, Unit> DetachRecordCommand { get; }

    /// <summary>
    /// Document sélectionné pour la prochaine question.
    /// </summary>
    [Reactive] public ChatAttachment? Attachment { get; private set; }

    [Reactive] public bool HasAttachment { get; private set; }
    [Reactive] public string AttachmentName { get; private set; } = string.Empty;
    [Reactive] public string AttachmentError { get; private set; } = string.Empty;

    /// <summary>
    /// Les bulles visibles du fil.
    /// </summary>
    public ObservableCollection<ChatBubble> Bubbles { get; } = [];

    [Reactive] public bool HasBubbles { get; private set; }

    // ---------------------------------------------------------------
    // Progression — vis-à-vis de l'utilisateur
    // ---------------------------------------------------------------

    /// <summary>
    /// Les étapes achevées pendant la question en cours. <p/>
    /// Repartent à zéro au début de <see cref="SendAsync"/>.
    /// </summary>
    public ObservableCollection<ChatStep> DoneSteps { get; } = [];

    /// <summary>
    /// L'étape en cours d'exécution — vide entre deux questions.
    /// </summary>
    [Reactive] public string RunningStep { get; private set; } = string.Empty;

    /// <summary>
    /// Le temps de cette attente.
    /// </summary>
    [Reactive] public string ElapsedText { get; private set; } = string.Empty;

    /// <summary>
    /// Rejoue chaque étape terminée dans l'ordre où elle l'a été — jamais l'inverse.
    /// </summary>
    private void OnProgressed(IReadOnlyList<AiStep> steps)
    {
        // Progress may be reported from any thread, and bound state is changed only through OnUi.
        OnUi(() =>
        {
            // Each event carries the full step list, so the done steps are rebuilt from scratch.
            // The running step is the last one not yet done.
            DoneSteps.Clear();
            foreach (var step in steps.Where(step => step.IsDone))
                DoneSteps.Add(new ChatStep(step));
            RunningStep = steps.LastOrDefault(step => !step.IsDone)?.Label ?? string.Empty;
            ShowElapsed();
        });
    }

    private void ShowElapsed()
    {
        // The seconds are truncated, so 1.9 s shows as 1. Outside a question the stopwatch is not
        // running and the text is empty.
        ElapsedText = _since.IsRunning
            ? string.Format(LanguageLocalizer.Instance["AiWaitElapsedFormat"], (int)_since.Elapsed.TotalSeconds)
            : string.Empty;
    }

    /// <summary>Vide le fil, oublie la session et délie la fiche suivie.</summary>
    public void Reset()
    {
        // This uses the field rather than Engine, so a view model that never asked anything does
        // not create an engine just to clear it.
        _engine?.Clear();
        Bubbles.Clear();
        // With no session id, the next SendAsync starts a new session in the history.
        SessionId = null;
        Attachment = null;
        Detach();
    }

    // ---------------------------------------------------------------
    // Pièces jointes
    // ---------------------------------------------------------------

    /// <summary>
    /// Vrai si le document est admis pour la prochaine question — chemin testable sans
    /// boîte de sélection, mêmes contrôles que <see cref="PickAttachmentAsync"/>.
    /// </summary>
    public bool Attach(string fileName, byte[] content)
    {
        // On refusal the error is set and the previously accepted attachment stays as it was.
        AttachmentError = string.Empty;
        var extension = Path.GetExtension(fileName);
        // Extensions compare case-insensitively, so "scan.PDF" is accepted. A name with no
        // extension is refused.
        if (!MediaTypes.TryGetValue(extension, out var mediaType))
        {
            AttachmentError = LanguageLocalizer.Instance["AiAttachmentFormatRefused"];
            return false;
        }

        // The limit is 20 × 1024 × 1024 = 20,971,520 bytes. A file of exactly that size is
        // accepted, and an empty file is refused.
        if (content.Length > AttachmentSizeLimit || content.Length == 0)
        {
            AttachmentError = LanguageLocalizer.Instance["AiAttachmentSizeRefused"];
            return false;
        }

        // Only the file name is kept, without its directory.
        Attachment = new ChatAttachment(Path.GetFileName(fileName), content, mediaType);
        return true;
    }

    private async Task PickAttachmentAsync()
    {
        var desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        if (desktop is null)
            return;
        var topLevel = TopLevel.GetTopLevel(desktop.MainWindow!);
        if (topLevel is null)
            return;

        var picks = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("Documents (*.pdf, *.jpg, *.png)")
                { Patterns = ["*.pdf", "*.jpg", "*.jpeg", "*.png"] }],
        });
        // A cancelled picker leaves the current attachment and error untouched.
        if (picks.Count == 0)
            return;

        try
        {
            // The whole file is read into memory, and Attach checks its size afterwards.
            await using var stream = await picks[0].OpenReadAsync();
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            Attach(picks[0].Name, memory.ToArray());
        }
        catch (System.Exception exception)
        {
            AttachmentError = exception.Message;
        }
    }

    // ---------------------------------------------------------------
    // Conversation persistée
    // ---------------------------------------------------------------

    /// <summary>
    /// Rouvre une discussion depuis l'historique : ses messages redeviennent des bulles, et
    /// les suivantes se rangent à la suite dans la même session.
    /// Les pièces jointes ne ressortent pas de l'historique — seul leur nom y est gardé.
    /// </summary>
    public async Task LoadAsync(System.Guid sessionId)
    {
        if (History is null)
            return;
        // Reset clears the thread, the engine, the attachment and the followed record before the
        // saved session is adopted. Later messages then append to that session.
        Reset();
        SessionId = sessionId;
        foreach (var entry in await History.EntriesAsync(sessionId))
            Bubbles.Add(await RebuildAsync(entry));
    }

    /// <summary>
    /// Rebâtit la bulle d'un message de l'historique : une action proposée n'est reproposée
    /// que si son outil l'accepte encore.
    /// </summary>
    private async Task<ChatBubble> RebuildAsync(ChatEntryDto entry)
    {
        // Only assistant entries can carry a stored action. Replaying it calls the tool again with
        // the stored arguments, so the card offers the tool's current action, not the one saved.
        AiStoredAction? stored = entry.IsUser ? null : AiStoredAction.FromJson(entry.ActionJson);
        var toolbox = stored is null ? null : Engine?.Toolbox;
        if (toolbox is null)
            return new ChatBubble(this, entry.IsUser, entry.Text, entry.Sources, entry.AttachmentName);

        try
        {
            var result = await toolbox.CallAsync(stored!.Tool, stored.Arguments);
            var refusal = result.Refusal;
            // A refusal keeps the old text and shows the refusal on the card in place of the
            // action.
            if (refusal is not null) // le droit d'écrire a pu disparaître entre-temps — on n'efface rien, on le dit
                return new ChatBubble(this, entry.IsUser, entry.Text, entry.Sources, entry.AttachmentName,
                    card: new ChatActionCard(this, stored.Summary, refusal));
            if (result.Action is null)
                return new ChatBubble(this, entry.IsUser, entry.Text, entry.Sources, entry.AttachmentName);

            return new ChatBubble(this, new AiMessage
            {
                Speaker = AiSpeaker.Assistant,
                Text = entry.Text,
                Sources = string.IsNullOrEmpty(entry.Sources)
                    ? []
                    : entry.Sources.Split(" · ", System.StringSplitOptions.None),
                PendingAction = result.Action,
            }, entry.Id);
        }
        catch (System.Exception exception)
        {
            AppLog.Warning(exception, "Rejeu d'une action proposée par l'assistant");
            return new ChatBubble(this, entry.IsUser, entry.Text, entry.Sources, entry.AttachmentName);
        }
    }

    // ---------------------------------------------------------------
    // Actions proposées par l'assistant
    // ---------------------------------------------------------------

    internal async Task<System.Guid?> AppendAsync(bool isUser, string text, string? sources = null)
    {
        // The bubble is added even without history. An id is returned only when the message was
        // persisted.
        Bubbles.Add(new ChatBubble(this, isUser, text, sources));
        if (History is { } history && SessionId is { } sessionId)
            return await history.AppendAsync(sessionId, isUser, text, sources);

        return null;
    }

    /// <summary>Inscrit, dans la suite du même échange, ce qu'une action proposée est devenue.</summary>
    internal async Task RecordAsync(string text)
    {
        // With no history or no session, the outcome is not recorded. A failing write is logged,
        // not thrown.
        if (History is not { } history || SessionId is not { } sessionId)
            return;
        try
        {
            await history.AppendAsync(sessionId, isUser: false, text);
        }
        catch (System.Exception exception)
        {
            AppLog.Warning(exception, "Enregistrement du résultat d'une action de l'assistant");
        }
    }

    /// <summary>
    /// Clôt la proposition d'un message, une fois le sort connu : effacée, refusée, ou
    /// devenue sans objet. Sans cela tous les boutons du fil offrent encore l'action périmée.
    /// </summary>
    internal async Task SettleAsync(System.Guid? entryId)
    {
        // A message that was never persisted has no id, and there is nothing to settle.
        if (entryId is not { } id || History is not { } history)
            return;
        try
        {
            await history.SettleActionAsync(id);
        }
        catch (System.Exception exception)
        {
            AppLog.Warning(exception, "Clôture d'une action de l'assistant");
        }
    }

    /// <summary>
    /// Publie sur le bus des modules la confirmation d'une action de l'assistant.
    /// </summary>
    internal void Trace(AssistantActionConfirmedEvent evt)
    {
        try
        {
            ApplicationServiceProvider.ResolveService<IModuleEventBus>()
                .Publish(evt);
        }
        catch (System.Exception)
        {
            // Pas de bus — la confirmation, elle, s'est bien produite.
        }
    }

    private async Task SendAsync()
    {
        if (Engine is null)
            return;
        // Question and attachment are cleared before the first await. IsGenerating is only set
        // further down, so during StartAsync it is these empty inputs that make canSend false and
        // stop a second send.
        var question = Question.Trim();
        var attachment = Attachment;
        Question = string.Empty;
        Attachment = null;

        // A session is started only on the first send. An attachment-only question names the
        // session after the file.
        if (History is not null && SessionId is null)
            SessionId = await History.StartAsync(question.Length > 0 ? question : attachment?.Name ?? string.Empty);

        // Context is primed before the user bubble is added and before anything is asked, so both
        // tools and engine see the current record or screen.
        await PrimeContextAsync();

        Bubbles.Add(new ChatBubble(this, isUser: true, question, attachmentName: attachment?.Name,
            shared: question.Length > 0 ? Engine.SharedFields(question) : null));
        if (History is not null && SessionId is { } sessionId)
            await History.AppendAsync(sessionId, isUser: true, question, attachmentName: attachment?.Name);

        IsGenerating = true;
        DoneSteps.Clear();
        RunningStep = LanguageLocalizer.Instance["AiChatTyping"];
        _since.Restart();
        ShowElapsed();
        _elapsed.Start();
        try
        {
            // Attachment tools run before the question is asked. With an attachment and no text,
            // AskAsync is skipped. With both, the attachment is also sent to the engine.
            if (attachment is not null)
                await ProposeForAttachmentAsync(attachment, question);

            if (question.Length > 0)
                await AskAsync(question, attachment);
        }
        finally
        {
            // This cleanup runs even when a step throws or is stopped. Changed is raised on every
            // way out, not only on success.
            IsGenerating = false;
            _elapsed.Stop();
            _since.Reset();
            DoneSteps.Clear();
            RunningStep = string.Empty;
            ElapsedText = string.Empty;
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Dépose le document joint, puis laisse chaque outil <see cref="IAiAttachmentTool"/> qui
    /// l'accepte proposer ce qu'il en tire — chaque proposition avec ses boutons.
    /// </summary>
    private async Task ProposeForAttachmentAsync(ChatAttachment attachment, string question)
    {
        var toolbox = Engine?.Toolbox;
        if (toolbox is null)
            return;
        // OrderBy is stable and ascending, so lower ranks propose first and equal ranks keep the
        // toolbox order.
        var tools = toolbox.Tools.OfType<IAiAttachmentTool>()
            .Where(tool => tool.Accepts(attachment.Name, attachment.MediaType, question))
            .OrderBy(tool => tool.Rank)
            .ToList();
        if (tools.Count == 0)
        {
            await AppendAsync(false, LanguageLocalizer.Instance["AiAttachmentNothingToPropose"]);
            return;
        }

        System.Guid fileId;
        try
        {
            // A missing document store is thrown on purpose, so it is reported to the user through
            // the same path as a failed upload.
            if (Files is null)
                throw new System.InvalidOperationException("no document store");
            var file = await Files.UploadFile(attachment.Name, attachment.Content);
            fileId = file.Id;
        }
        catch (System.Exception exception)
        {
            AppLog.Error(exception, "Dépôt d'une pièce jointe de l'assistant");
            await AppendAsync(false, string.Format(LanguageLocalizer.Instance["AiActionFailedFormat"], exception.Message));
            return;
        }

        var proposed = 0;
        foreach (var tool in tools)
        {
            // The same arguments are stored with any resulting action, so RebuildAsync can replay
            // this exact call.
            var arguments = AiAttachmentArguments.For(fileId, attachment.Name, attachment.MediaType, question);
            var result = await toolbox.CallAsync(tool.Name, arguments);
            // Tools with nothing to say are not counted. If every tool stays silent, one "nothing
            // to propose" message is added at the end.
            if (result.HasNothingToSay)
                continue;
            proposed++;
            var text = result.IsRefused
                ? string.Format(LanguageLocalizer.Instance["AiAttachmentRefusedFormat"], result.Refusal)
                : string.Join('\n', result.Rows);
            var message = new AiMessage
            {
                Speaker = AiSpeaker.Assistant,
                Text = text,
                Sources = string.IsNullOrWhiteSpace(result.Scope) ? [] : [result.Scope!],
                PendingAction = result.Action,
            };
            var storedId = History is not null && SessionId is { } sessionId
                ? await History.AppendAsync(sessionId, isUser: false, text,
                    message.Sources.Count > 0 ? string.Join(" · ", message.Sources) : null,
                    result.Action is null ? null
                        : new AiStoredAction(tool.Name, arguments, result.Action.Summary).ToJson())
                : (Guid?)null;
            Bubbles.Add(new ChatBubble(this, message, storedId));
            // The first proposal replaces the "typing" step.
            RunningStep = string.Empty;
        }

        if (proposed == 0)
            await AppendAsync(false, LanguageLocalizer.Instance["AiAttachmentNothingToPropose"]);
    }

    private async Task AskAsync(string question, ChatAttachment? attachment)
    {
        // La bulle vide est réutilisée pendant le streaming, puis remplacée par la version
        // finale (sources, action).
        var live = new ChatBubble(this, isUser: false, string.Empty);
        void OnStreamed(AiMessage message) => OnUi(() =>
        {
            live.Text = message.Text;
            // Stream updates arrive repeatedly, and the Contains check adds the live bubble only
            // once.
            if (message.Text.Length > 0 && !Bubbles.Contains(live))
                Bubbles.Add(live);
            if (message.Text.Length == 0)
                Bubbles.Remove(live); // une passe d'outils sans narration retire l'indicateur devenu inutile
            if (message.Text.Length > 0)
                RunningStep = string.Empty; // la narration prend le relais de l'étape en cours
            Grew?.Invoke(); // le défilement
        });

        Engine!.Streamed += OnStreamed;
        Engine.Progressed += OnProgressed;
        try
        {
            var answer = await Engine.AskAsync(question,
                attachment is null ? null : [AiAttachment.FromBytes(attachment.MediaType, attachment.Content)]);
            System.Guid? storedId = null;
            if (History is not null && SessionId is { } sessionId)
            {
                var pending = answer.PendingAction;
                var call = answer.PendingCall;
                storedId = await History.AppendAsync(sessionId, isUser: false, answer.Text,
                    answer.Sources.Count > 0 ? string.Join(" · ", answer.Sources) : null,
                    pending is null || call is null ? null : new AiStoredAction(call.Name, new Dictionary<string, string>(call.Arguments), pending.Summary).ToJson());
            }
            // The final bubble takes the live bubble's place in the thread. If no text was ever
            // streamed, the live bubble was never added and the answer is appended.
            var index = Bubbles.IndexOf(live);
            if (index >= 0)
                Bubbles[index] = new ChatBubble(this, answer, storedId);
            else
                Bubbles.Add(new ChatBubble(this, answer, storedId));
            // A notification is sent only when no view is attached and the answer has text.
            // Questions over 60 characters keep their first 57, trimmed, plus "…", so an
            // 80-character question shows at most 58.
            if (System.Threading.Volatile.Read(ref _attachedViews) == 0 && answer.Text.Length > 0)
                SystemNotificationService.Instance.Notify(LanguageLocalizer.Instance["AiChatAnswerReadyTitle"],
                    string.Format(LanguageLocalizer.Instance["AiChatAnswerReadyFormat"],
                        question.Length <= 60 ? question : question[..57].TrimEnd() + "…"));
        }
        finally // le souscripteur ne survit pas à la question : un tour de plus le doublerait
        {
            Engine.Streamed -= OnStreamed;
            Engine.Progressed -= OnProgressed;
        }
    }

    private static void OnUi(System.Action action)
    {
        var dispatcher = Dispatcher.UIThread;
        if (dispatcher.CheckAccess())
            action();
        else
            dispatcher.Post(action);
    }
}
