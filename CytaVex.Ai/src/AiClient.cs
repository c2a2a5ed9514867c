using System.Diagnostics;
using System.Runtime.CompilerServices;
using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>What a turn of the conversation with tools gave.</summary>
public sealed class AiToolAnswer
{
    public string Text { get; init; } = string.Empty;

    /// <summary>The scopes the tools answered from, in the order they were read.</summary>
    public IReadOnlyList<string> Sources { get; init; } = [];

    /// <summary>A tool answered more rows than it hands over.</summary>
    public bool Truncated { get; init; }

    /// <summary>The provider took no tools: the answer comes from the fields alone.</summary>
    public bool ToolsUnavailable { get; init; }

    /// <summary>The calls refused on the way, each with its reason.</summary>
    public IReadOnlyList<string> Refusals { get; init; } = [];

    public IReadOnlyList<AiTable> Tables { get; init; } = [];

    /// <summary>An action a tool proposed, waiting for the user's click.</summary>
    public AiPendingAction? PendingAction { get; init; }

    /// <summary>The call that proposed it.</summary>
    public AiToolCall? PendingCall { get; init; }

    /// <summary>A question a tool asked back; the user's next message answers it.</summary>
    public AiPendingPrecision? PendingPrecision { get; init; }
}

/// <summary>
/// The one way to the assistant. Every call passes the gate (licence, consent, connection) first,
/// is logged by the names of the fields it sends — never their values — and leaves one entry in
/// the usage log, whose id <see cref="LastEntryId"/> gives back so a decision can be recorded on it.
/// </summary>
public sealed class AiClient
{
    /// <summary>The most calls to the provider one question may take before it is answered.</summary>
    public const int MaxToolTurns = 6;

    readonly IAiProvider _provider;
    readonly AiGate _gate;
    readonly Action<string>? _log;
    readonly IAiUsageLog _usage;
    readonly Func<long?>? _userId;

    public AiClient(IAiProvider provider, AiGate gate, Action<string>? log = null, IAiUsageLog? usage = null, Func<long?>? userId = null)
    {
        _provider = provider;
        _gate = gate;
        _log = log;
        _usage = usage ?? NullAiUsageLog.Instance;
        _userId = userId;
    }

    /// <summary>The usage-log entry of the last call made through this client.</summary>
    public Guid LastEntryId { get; private set; }

    /// <summary>Asks once and returns the whole answer.</summary>
    public async Task<AiAnswer> AskAsync(AiRequest request, CancellationToken cancellationToken = default)
    {
        if (!_gate.IsAvailable)
            return AiAnswer.Unavailable(_gate.Availability.ToString());

        Log(request);
        AiAnswer answer;
        try
        {
            answer = await _provider.AskAsync(request, cancellationToken);
        }
        catch (HttpRequestException)
        {
            answer = AiAnswer.Unavailable("service injoignable");
        }
        Record(request, answer.Model, answer.InputTokens, answer.OutputTokens, answer.Succeeded);
        return answer;
    }

    /// <summary>
    /// The answer as it is written. A provider that cannot stream gives it in one piece; a closed
    /// gate gives nothing.
    /// </summary>
    public async IAsyncEnumerable<string> StreamAsync(AiRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (!_gate.IsAvailable)
            yield break;

        if (_provider is not IAiStreamingProvider streaming)
        {
            var answer = await AskAsync(request, cancellationToken);
            if (answer.Succeeded)
                yield return answer.Text!;
            yield break;
        }

        Log(request);
        var received = false;
        try
        {
            await foreach (var part in streaming.StreamAsync(request, cancellationToken))
            {
                received = true;
                yield return part;
            }
        }
        finally
        {
            Record(request, request.Model, 0, 0, received);
        }
    }

    /// <summary>
    /// Asks with the toolbox: the model calls tools — only through <see cref="AiToolbox.CallAsync"/>,
    /// so the permission check holds at every call — until it answers in text, a tool proposes an
    /// action for the user to confirm, or a tool asks the user a question. A provider that takes
    /// no tools answers from the fields alone.
    /// </summary>
    public async Task<AiToolAnswer> AskWithToolsAsync(AiRequest request, AiToolbox toolbox, CancellationToken cancellationToken,
        Action<string>? onText = null, Action<AiStep>? onStep = null, AiPendingPrecision? pending = null)
    {
        if (!_gate.IsAvailable)
            return new AiToolAnswer { Text = Unavailable(_gate.Availability.ToString()), ToolsUnavailable = true };
        if (_provider is not (IAiToolUsingProvider or IAiToolStreamingProvider))
            return await WithoutToolsAsync(request, cancellationToken);

        // The question a tool asked last turn goes back with the user's answer, once, and the
        // bureau that tool belongs to is open again.
        if (pending is not null)
        {
            var fields = new Dictionary<string, string>(request.Fields)
            {
                ["precision_demandee"] = pending.Call.Name + " a demandé : " + pending.Question,
            };
            request = request with { Fields = fields };
        }
        var route = new AiToolRoute(toolbox, pending?.Domain);

        var exchanges = new List<AiToolExchange>();
        var sources = new List<string>();
        var refusals = new List<string>();
        var tables = new List<AiTable>();
        var truncated = false;

        AiToolAnswer Answer(string text) => new()
        {
            Text = text, Sources = sources, Refusals = refusals, Tables = tables, Truncated = truncated,
        };

        Log(request);
        for (var turnIndex = 0; turnIndex < MaxToolTurns; turnIndex++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var turn = await TurnAsync(request, route.Declared, exchanges, onText, cancellationToken);

            // The first turn failed, as it does when the selected provider takes no tools: answer
            // without them rather than not at all.
            if (turn.Error is not null && turnIndex == 0)
                return await WithoutToolsAsync(request, cancellationToken);

            Record(request, turn.Model, turn.InputTokens, turn.OutputTokens, turn.Error is null);
            if (turn.Error is not null)
                return Answer(Unavailable(turn.Error));
            if (turn.Call is not { } call)
                return Answer(turn.Text ?? string.Empty);

            var routed = route.Routes(call.Name);
            var label = routed
                ? "Ouverture du domaine " + string.Join(' ', call.Arguments.Values)
                : toolbox.Tools.FirstOrDefault(tool => string.Equals(tool.Name, call.Name, StringComparison.OrdinalIgnoreCase))
                    ?.RunningLabel is { Length: > 0 } running ? running : call.Name;
            var kind = routed ? AiStepKind.Domain : AiStepKind.Tool;
            onStep?.Invoke(new AiStep(kind, label));
            var watch = Stopwatch.StartNew();
            var result = routed
                ? route.Open(call.Arguments)
                : await toolbox.CallAsync(call.Name, call.Arguments, cancellationToken);
            onStep?.Invoke(new AiStep(kind, label) { IsDone = true, Duration = watch.Elapsed });

            if (result.IsRefused)
                refusals.Add(call.Name + " : " + result.Refusal);
            if (result.NeedsMorePrecision)
                return new AiToolAnswer
                {
                    Text = result.Precision!, Sources = sources, Refusals = refusals, Tables = tables, Truncated = truncated,
                    PendingPrecision = new AiPendingPrecision(call, result.Precision!, route.Current),
                };

            if (result.Table is not null)
                tables.Add(result.Table);
            if (!string.IsNullOrWhiteSpace(result.Scope) && !sources.Contains(result.Scope))
                sources.Add(result.Scope);
            truncated |= result.Truncated;

            // The model never runs a command: a proposed action ends the turn and waits for the click.
            if (result.Action is not null)
                return new AiToolAnswer
                {
                    Text = string.Join('\n', result.Rows), Sources = sources, Refusals = refusals, Tables = tables,
                    Truncated = truncated, PendingAction = result.Action, PendingCall = call,
                };

            exchanges.Add(new AiToolExchange(call, result));
        }

        return Answer(Unavailable("trop d'appels d'outils pour une seule question"));
    }

    /// <summary>What the user did with a suggestion, on the usage-log entry of the call that made it.</summary>
    public void RecordDecision(Guid entryId, AiDecision decision) => _usage.SetDecision(entryId, decision);

    async Task<AiToolTurn> TurnAsync(AiRequest request, IReadOnlyList<IAiTool> declared, IReadOnlyList<AiToolExchange> exchanges,
        Action<string>? onText, CancellationToken cancellationToken)
    {
        if (_provider is IAiToolStreamingProvider streaming)
        {
            var shown = string.Empty;
            AiToolTurn? final = null;
            await foreach (var chunk in streaming.ContinueStreamAsync(request, declared, exchanges, cancellationToken))
            {
                if (!string.IsNullOrEmpty(chunk.Text))
                {
                    shown += chunk.Text;
                    onText?.Invoke(shown);
                }
                if (chunk.Turn is not null)
                    final = chunk.Turn;
            }
            return final ?? new AiToolTurn(shown, null, null, 0, 0, null);
        }

        var turn = await ((IAiToolUsingProvider)_provider).ContinueAsync(request, declared, exchanges, cancellationToken);
        if (turn.Call is null && !string.IsNullOrEmpty(turn.Text))
            onText?.Invoke(turn.Text);
        return turn;
    }

    async Task<AiToolAnswer> WithoutToolsAsync(AiRequest request, CancellationToken cancellationToken)
    {
        var answer = await AskAsync(request, cancellationToken);
        return new AiToolAnswer
        {
            Text = answer.Succeeded ? answer.Text ?? string.Empty : Unavailable(answer.Failure),
            ToolsUnavailable = true,
        };
    }

    /// <summary>The names of the fields sent, never their values.</summary>
    void Log(AiRequest request)
        => _log?.Invoke($"IA « {request.Purpose} » : champs envoyés {string.Join(", ", request.Fields.Keys)}"
                        + (request.Attachments is { Count: > 0 } files ? $", {files.Count} pièce(s) jointe(s)" : string.Empty));

    void Record(AiRequest request, string? model, int inputTokens, int outputTokens, bool succeeded)
        => LastEntryId = _usage.Record(new AiUsageEntry
        {
            UserId = _userId?.Invoke(),
            Purpose = request.Purpose,
            Model = model ?? request.Model,
            InputTokens = inputTokens,
            OutputTokens = outputTokens,
            Succeeded = succeeded,
        });

    static string Unavailable(string? reason) =>
        "L'assistance n'est pas disponible pour le moment" + (string.IsNullOrWhiteSpace(reason) ? "." : $" ({reason}).");
}
