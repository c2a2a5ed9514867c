using System.Text.RegularExpressions;
using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>One blob in the conversation.</summary>
public sealed class AiMessage
{
    public required AiSpeaker Speaker { get; init; }
    public string Text { get; set; } = string.Empty;

    /// <summary>An answer still being written.</summary>
    public bool IsStreaming { get; set; }
    /// <summary>Sources actually consulted, shown under the answer (spec §2.3 — never on thin air).</summary>
    public IReadOnlyList<string> Sources { get; set; } = [];
    /// <summary>Some text was cut on the way — the subscriber decides what the limit is.</summary>
    public bool Truncated { get; set; }
    /// <summary>The tools were not available: the answer is built from the seen screen alone.</summary>
    public bool WithoutTools { get; set; }
    /// <summary>Tax, legal: the fences hold and a professional is expected downstream.</summary>
    public bool NeedsProfessionalAdvice { get; set; }
    /// <summary>
    /// The fences the engine lowered on the way: the requested tools, and
    /// the ones whose arguments were coerced into strings. Honest answers
    /// the model may omit from its reply — the host surfaces them itself.
    /// </summary>
    public IReadOnlyList<string> Refusals { get; set; } = [];
    /// <summary>The tables the fetchers returned this turn: real rows, real columns.</summary>
    public IReadOnlyList<AiTable> Tables { get; set; } = [];

    /// <summary>
    /// A proposed search, awaiting the user's confirmation. The model never
    /// writes: it proposes, the user confirms with a click.
    /// </summary>
    public AiPendingAction PendingAction { get; set; }

    /// <summary>
    /// A call the model asked for but that was not run — the user must
    /// confirm it with a click. The model never runs a command itself.
    /// </summary>
    public AiToolCall PendingCall { get; set; }

    /// <summary>A surface file (image or document) that was sent with the question.</summary>
    public string AttachmentName { get; set; }
}

/// <summary>
/// The assistant's conversation, independent of any screen — AvalonDock panel
/// or CLI process. A window's only business is to render <see cref="Messages"/>
/// and drain <see cref="Streamed"/>; the transport, fall-back and history
/// handling all live here and stay testable without Avalonia.
/// </summary>
public sealed class AiConversationEngine
{
    /// <summary>Words the regulated path is expected to use, in French and English.</summary>
    static readonly Regex Regulated = new(
        "fiscal|impot|impôt|tva|taxe|juridique|legal|légal|loi|contrat|litige|notaire|avocat|penalite|pénalité|amende|redressement|succession|heritage|héritage",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    readonly AiClient _client;
    readonly IAiProvider _provider;
    readonly Func<AiSharingLevel> _sharing;
    readonly AiToolbox _toolbox;

    CancellationTokenSource _generation;

    public AiConversationEngine(AiClient client, IAiProvider provider, Func<AiSharingLevel> sharing, AiToolbox toolbox = null)
    {
        _client = client;
        _provider = provider;
        _sharing = sharing;
        _toolbox = toolbox;
    }

    /// <summary>The tools this conversation carries — empty without a catalogue.</summary>
    public AiToolbox Toolbox => _toolbox;

    public List<AiMessage> Messages { get; } = [];

    /// <summary>What the assistant knows of the current screen. <see cref="AiScreenContext.None"/> = nothing this turn.</summary>
    public AiScreenContext Context { get; set; } = AiScreenContext.None;

    /// <summary>How the moment is read. Replaceable in tests, bound to the clock in the app.</summary>
    public Func<DateTime> Clock { get; set; } = () => DateTime.Now;

    public bool IsGenerating => _generation is not null;

    /// <summary>A blob refreshed from its stream; the subscriber re-reads <see cref="AiMessage.Text"/>.</summary>
    public event Action<AiMessage> Streamed;

    /// <summary>How long the local model stays in memory — ask sooner and nothing waits.</summary>
    public static TimeSpan StaysWarm => LocalAiProvider.KeepAlive;

    readonly List<AiStep> _steps = [];

    /// <summary>
    /// What the engine is doing, live: video first, then each tool with what it
    /// looked at, then the answer. Empty when there is nothing to account for.
    /// </summary>
    public event Action<IReadOnlyList<AiStep>> Progressed;

    bool IsCold
    {
        get
        {
            var answered = _lastAnswered;
            return answered is null || Clock() - answered.Value > StaysWarm;
        }
    }

    /// <summary>
    /// Fields actually sent, ready for a listing. The question always travels;
    /// the screen only in <see cref="AiSharingLevel.Extended"/>. In
    /// <see cref="AiSharingLevel.CurrentQuestionOnly"/> the same truth reaches
    /// the backend — it is not a drawn menu.
    /// </summary>
    public IReadOnlyDictionary<string, string> SharedFields(string question)
    {
        // The instruction and the question are always sent, whatever the sharing level; only the
        // screen fields further down depend on it.
        var fields = new Dictionary<string, string>
        {
            ["consigne"] = Instruction(),
            ["question"] = question,
        };

        // Recent exchange, so "et pour Alger ?" means something — bounded.
        var recent = Messages
            .Where(m => m.Speaker == AiSpeaker.User && !m.IsStreaming && m.Text.Length > 0 && m.Text != question)
            .TakeLast(6)
            .Select(m => "- " + (m.Text.Length <= 300 ? m.Text : m.Text[..297] + "…"))
            .ToList();
        if (recent.Count > 0)
            fields["conversation"] = "questions précédentes de l'utilisateur, pour situer celle-ci :\n" + string.Join('\n', recent);

        // No screen context: nothing more to send.
        if (Context.IsEmpty)
            return fields;

        fields["ecran"] = Context.Screen;
        // Below Extended, only the screen name travels; its fields are never copied into the
        // request.
        if (_sharing() == AiSharingLevel.Extended)
            foreach (var (name, value) in Context.Fields)
                fields[name] = value;
        return fields;
    }

    string Instruction() =>
        "Tu es l'assistant d'CytaVex, logiciel immobilier algérien. Réponds en français, bref et précis. "
        + (_toolbox is { Domains.Count: > 0 } ? "Tes outils arrivent par domaine : appelle d'abord ouvrir_domaine avec le domaine concerné, puis sers-toi des outils qu'il te rend. recherche_fiches ne sert qu'à retrouver une fiche dont tu n'as que le nom. " : "Pour tout CHIFFRE ou toute RECHERCHE, utilise les outils — recherche_fiches retrouve n'importe quelle fiche par le sens. ")
        + "Les outils « proposer_… » préparent une action que l'utilisateur confirmera d'un clic : sers-t'en dès qu'on te demande de créer quelque chose. "
        + "N'invente jamais la valeur d'un paramètre : n'y mets que ce que l'utilisateur a énoncé (un nom, un montant, une date), jamais un exemple ni un libellé générique. S'il n'a rien énoncé, appelle l'outil SANS AUCUN paramètre : l'outil demandera lui-même ce qui manque, et c'est la bonne conduite. Ne devine jamais un chiffre.";

    /// <summary>
    /// Ask <paramref name="question"/> and return the completed answer blob.
    /// </summary>
    public Task<AiMessage> AskAsync(string question) => AskAsync(question, null);

    /// <summary>
    /// Same as <see cref="AskAsync(string)"/>, with surface files (images,
    /// plans, documents) the assistant reads along with the question.
    /// </summary>
    public async Task<AiMessage> AskAsync(string question, IReadOnlyList<AiAttachment> attachments)
    {
        question = question.Trim();
        if (question.Length == 0)
            throw new ArgumentException("question vide", nameof(question));

        Messages.Add(new AiMessage { Speaker = AiSpeaker.User, Text = question });
        var answer = new AiMessage
        {
            Speaker = AiSpeaker.Assistant,
            IsStreaming = true,
            NeedsProfessionalAdvice = Regulated.IsMatch(question),
        };
        Messages.Add(answer);

        // The assistant sees the screen it is opened on; decreed fields only
        // enrich the message actually sent, not what the screen holds.
        Context = await ScreenContextAsync(CancellationToken.None);

        var request = new AiRequest("assistant conversationnel", SharedFields(question),
            Attachments: attachments is { Count: > 0 } ? attachments : null);
        _generation = new CancellationTokenSource();
        var token = _generation.Token;
        _steps.Clear();
        // Cold means no answer yet, or the last one came more than StaysWarm ago; in that case the
        // waking step is shown already done, ahead of the tool steps.
        if (IsCold)
            _steps.Add(new AiStep(AiStepKind.Waking, "Première question depuis un moment : le moteur se réveille, la réponse peut tarder.") { IsDone = true });
        Progressed?.Invoke([.. _steps]);

        try
        {
            // The toolbox path runs only when the catalogue holds at least one tool; otherwise the
            // answer is streamed as plain text and flagged as built without tools.
            if (_toolbox is { Tools: { Count: > 0 } } toolbox)
            {
                // The pending confirmation is taken before the call and cleared, so it is handed
                // to the model exactly once; the result then sets it again, or leaves it null.
                var pending = _pending;
                _pending = null;
                var result = await _client.AskWithToolsAsync(request, toolbox, token, text =>
                {
                    // Once Stop is requested, late callbacks from the client must not overwrite
                    // the text or raise Streamed for an answer that has stopped.
                    if (token.IsCancellationRequested) return;
                    answer.Text = text;
                    Streamed?.Invoke(answer);
                }, Record, pending);
                _pending = result.PendingPrecision;
                answer.Text = result.Text;
                answer.Sources = result.Sources;
                answer.Truncated = result.Truncated;
                answer.WithoutTools = result.ToolsUnavailable;
                answer.Refusals = result.Refusals;
                answer.Tables = result.Tables;
                answer.PendingAction = result.PendingAction;
                answer.PendingCall = result.PendingCall;
            }
            else
            {
                var received = false;
                await foreach (var delta in _client.StreamAsync(request, token))
                {
                    if (token.IsCancellationRequested) break;
                    answer.Text += delta;
                    received = true;
                    Streamed?.Invoke(answer);
                }
                // The fallback wording only replaces a stream that ended empty without being
                // stopped; a cancelled turn keeps whatever arrived, even if that is nothing.
                if (!received && !token.IsCancellationRequested && answer.Text.Length == 0)
                    answer.Text = Unavailable();
                answer.WithoutTools = true;
            }
        }
        catch (OperationCanceledException) { /* neither a fall-back nor a wording */ }
        catch (Exception error)
        {
            answer.Text = Unavailable(error.Message);
        }
        finally
        {
            answer.IsStreaming = false;
            // The warm clock restarts after every turn, even a failed one, so the next question
            // within StaysWarm shows no waking step.
            _lastAnswered = Clock();
            _generation?.Dispose();
            // Setting this to null is what makes IsGenerating false; Stop after this point does
            // nothing.
            _generation = null;
            _steps.Clear();
            Progressed?.Invoke([]);
        }
        return answer;
    }

    // The detail announced as open names the screen; without one, the context
    // stays as it was.
    async Task<AiScreenContext> ScreenContextAsync(CancellationToken cancellationToken)
    {
        var open = AiOpenScreen.Instance;
        if (open.Current is not { } current)
            return Context;

        var (owner, id) = current;
        // When a toolbox domain covers the owner, the screen takes the domain's name; otherwise
        // the raw owner kind is used.
        var domain = _toolbox?.Domains.FirstOrDefault(candidate => candidate.Covers(owner));
        var screen = domain?.Name ?? owner;

        // Field reading is skipped below Extended or when no reader is registered; the screen name
        // is still returned.
        if (_sharing() != AiSharingLevel.Extended || open.Fields is null)
            return new AiScreenContext(screen, new Dictionary<string, string>());

        // Outside the screen — a database that slips or stalls cannot sink the
        // question, which does not need this context to be answered.
        try
        {
            var shown = await open.Fields(owner, id, cancellationToken);
            return new AiScreenContext(screen, shown);
        }
        catch (Exception)
        {
            return new AiScreenContext(screen, new Dictionary<string, string>());
        }
    }


    /// <summary>The confirmation a previous turn asked for, waiting on the model's reading.</summary>
    AiPendingPrecision _pending;

    DateTime? _lastAnswered;

    /// <summary>Keep the shown line, replace an unfinished one — never pile up.</summary>
    void Record(AiStep step)
    {
        // A finished step replaces the unfinished step shown before it, so a tool appears as one
        // line rather than a started line followed by a done line.
        if (step.IsDone && _steps.Count > 0 && !_steps[^1].IsDone)
            _steps[^1] = step;
        else
            _steps.Add(step);
        Progressed?.Invoke([.. _steps]);
    }

    /// <summary>Stop the answer being written. The blob keeps what arrived.</summary>
    public void Stop() => _generation?.Cancel();

    /// <summary>Start a new conversation.</summary>
    public void Clear()
    {
        // Stop runs before the history is cleared, so a running turn ends, but its answer object
        // is no longer in Messages.
        Stop();
        Messages.Clear();
        _pending = null;
    }

    static string Unavailable(string reason = null) =>
        "L'assistance n'est pas disponible pour le moment" + (string.IsNullOrWhiteSpace(reason) ? "." : $" ({reason}).");
}
