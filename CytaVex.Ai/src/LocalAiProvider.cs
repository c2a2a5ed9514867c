/*
 * Sends chat, streaming, tool-calling and embedding requests to a local engine over its HTTP JSON
 * API, and lists the models it holds. Every public call reads the settings once and passes that
 * snapshot to the helpers, so one request keeps one address and model throughout. Chat requests
 * are built by Messages, which also picks the text or the vision model, and wrapped by Body with
 * the keep-alive time. Single answers are parsed by ReadTurn, while streamed answers are read line
 * by line. A non-success status becomes an Unavailable result instead of an exception, except in
 * ListModelsAsync, whose HTTP error TestAsync catches.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>Where the local engine listens, and the models it serves for each role.</summary>
public sealed record LocalAiSettings(string BaseUrl, string Model, string? EmbeddingModel, string? VisionModel);

/// <summary>
/// Talks to the AI engine running on the tenant's own machine or network (the Ollama HTTP API:
/// <c>/api/chat</c>, <c>/api/embed</c>, <c>/api/tags</c>). Nothing leaves the premises: no key, no
/// quota. Pictures, and PDF pages without a text layer, go to the vision model.
/// </summary>
public sealed class LocalAiProvider : IAiProvider, IAiStreamingProvider, IAiToolUsingProvider, IAiEmbeddingProvider
{
    /// <summary>How long the engine keeps a model in memory after a question.</summary>
    public static TimeSpan KeepAlive { get; } = TimeSpan.FromMinutes(30);

    readonly HttpClient _http;
    /// <summary>
    /// Invoked on every operation and never cached. DisplayName calls it on each read.
    /// </summary>
    readonly Func<LocalAiSettings> _settings;
    /// <summary>
    /// Returns the text layer of the given PDF bytes. A null or blank result counts as no text
    /// layer.
    /// </summary>
    readonly Func<byte[], string?>? _pdfText;
    /// <summary>
    /// Renders each PDF page as image bytes. Without it, a PDF with no text layer adds nothing to
    /// the request.
    /// </summary>
    readonly Func<byte[], IReadOnlyList<byte[]>>? _renderPages;

    /// <summary>
    /// The settings are read on every call, so a model or address changed in Settings applies to
    /// the next question.
    /// </summary>
    public LocalAiProvider(HttpClient http, Func<LocalAiSettings> settings,
        Func<byte[], string?>? pdfText = null, Func<byte[], IReadOnlyList<byte[]>>? renderPages = null)
    {
        _http = http;
        _settings = settings;
        _pdfText = pdfText;
        _renderPages = renderPages;
    }

    public string DisplayName => "Moteur local (" + _settings().Model + ")";

    public async Task<AiAnswer> AskAsync(AiRequest request, CancellationToken cancellationToken = default)
    {
        var settings = _settings();
        // A plain question replays no tool exchanges, hence the empty list.
        var (model, messages) = Messages(settings, request, []);
        // With stream false the engine answers with one JSON object, which ReadTurn parses as a
        // whole.
        using var response = await _http.PostAsJsonAsync(Url(settings, "/api/chat"),
            Body(model, messages, stream: false), cancellationToken);
        // Only a non-success status is turned into an answer here. Exceptions thrown by the call
        // itself reach the caller.
        if (!response.IsSuccessStatusCode)
            return AiAnswer.Unavailable($"moteur local indisponible ({(int)response.StatusCode})");

        // When the engine answers with a tool call instead of text, Text is null and Error is
        // null, so the question is reported as unreadable.
        var turn = ReadTurn(await response.Content.ReadAsStringAsync(cancellationToken), model);
        return turn.Error is not null || turn.Text is null
            ? AiAnswer.Unavailable(turn.Error ?? "réponse illisible")
            : AiAnswer.Ok(turn.Text, turn.Model, turn.InputTokens, turn.OutputTokens);
    }

    /// <summary>The engine answers when the conversation model is among those it holds.</summary>
    public async Task<AiAnswer> TestAsync(CancellationToken cancellationToken = default)
    {
        var model = _settings().Model;
        try
        {
            // EnsureSuccessStatusCode inside ListModelsAsync raises HttpRequestException on a
            // non-success status. An error status is therefore reported as unreachable, just like
            // a connection failure.
            var held = await ListModelsAsync(cancellationToken);
            return held.Any(installed => LocalAiCatalog.SameModel(installed.Name, model))
                ? AiAnswer.Ok("ok")
                : AiAnswer.Unavailable($"modèle {model} absent du moteur local");
        }
        catch (HttpRequestException)
        {
            return AiAnswer.Unavailable("moteur local injoignable");
        }
    }

    /// <summary>The models the engine holds, with their size.</summary>
    public async Task<IReadOnlyList<LocalAiModel>> ListModelsAsync(CancellationToken cancellationToken = default)
    {
        // Settings are read again here, so the listing follows the current address.
        using var response = await _http.GetAsync(Url(_settings(), "/api/tags"), cancellationToken);
        response.EnsureSuccessStatusCode();
        var root = JsonNode.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
        // A missing "models" array gives an empty list. Entries without a name are dropped, and a
        // missing size becomes 0.
        return (root?["models"] as JsonArray ?? [])
            .Where(model => model?["name"] is not null)
            .Select(model => new LocalAiModel(model!["name"]!.GetValue<string>(), model["size"]?.GetValue<long>() ?? 0))
            .ToList();
    }

    public async IAsyncEnumerable<string> StreamAsync(AiRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var settings = _settings();
        var (model, messages) = Messages(settings, request, []);
        using var message = new HttpRequestMessage(HttpMethod.Post, Url(settings, "/api/chat"))
        {
            Content = JsonContent.Create(Body(model, messages, stream: true)),
        };
        // ResponseHeadersRead lets the body be read as it arrives instead of after it is fully
        // buffered.
        using var response = await _http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        // A failed request ends the sequence with no items and no error, so the caller sees an
        // empty answer.
        if (!response.IsSuccessStatusCode)
            yield break;

        // One JSON object per line, the last one marked done.
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancellationToken));
        while (await reader.ReadLineAsync(cancellationToken) is { } line)
        {
            // Blank lines between the JSON objects are skipped rather than parsed.
            if (line.Length == 0)
                continue;
            var chunk = JsonNode.Parse(line);
            // Chunks with empty content, such as the final done object, yield nothing.
            if (chunk?["message"]?["content"]?.GetValue<string>() is { Length: > 0 } text)
                yield return text;
            // Reading stops at the done marker even if more lines follow. Otherwise it stops at
            // the end of the stream.
            if (chunk?["done"]?.GetValue<bool>() == true)
                yield break;
        }
    }

    public async Task<AiToolTurn> ContinueAsync(AiRequest request, IReadOnlyList<IAiTool> tools,
        IReadOnlyList<AiToolExchange> exchanges, CancellationToken cancellationToken = default)
    {
        var settings = _settings();
        // The earlier calls and their results are replayed after the user message so that the
        // engine sees the whole exchange.
        var (model, messages) = Messages(settings, request, exchanges);
        var body = Body(model, messages, stream: false);
        // Every tool is declared with the same schema: one string property named "parametres".
        // Only the name and description tell the tools apart.
        body["tools"] = new JsonArray(tools.Select(tool => (JsonNode)new JsonObject
        {
            ["type"] = "function",
            ["function"] = new JsonObject
            {
                ["name"] = tool.Name,
                ["description"] = tool.Description,
                ["parameters"] = new JsonObject
                {
                    ["type"] = "object",
                    ["properties"] = new JsonObject
                    {
                        ["parametres"] = new JsonObject
                        {
                            ["type"] = "string",
                            ["description"] = "Les paramètres de l'outil, en français.",
                        },
                    },
                },
            },
        }).ToArray());

        using var response = await _http.PostAsJsonAsync(Url(settings, "/api/chat"), body, cancellationToken);
        // A failed status yields a turn with no text, no call and zero tokens, carrying the status
        // code in its error.
        if (!response.IsSuccessStatusCode)
            return new AiToolTurn(null, null, null, 0, 0, $"moteur local indisponible ({(int)response.StatusCode})");
        return ReadTurn(await response.Content.ReadAsStringAsync(cancellationToken), model);
    }

    public async Task<AiEmbeddings> EmbedAsync(IReadOnlyList<string> texts, CancellationToken cancellationToken = default)
    {
        var settings = _settings();
        // Settings offer no choice of the embedding model: with none set, the catalogue's is used.
        if (string.IsNullOrWhiteSpace(settings.EmbeddingModel))
            settings = settings with { EmbeddingModel = LocalAiCatalog.DefaultEmbeddingModel };

        // All texts go in one request, and the answer is expected to list the vectors in the same
        // order.
        using var response = await _http.PostAsJsonAsync(Url(settings, "/api/embed"), new JsonObject
        {
            ["model"] = settings.EmbeddingModel,
            ["input"] = new JsonArray(texts.Select(text => (JsonNode)JsonValue.Create(text)).ToArray()),
            ["keep_alive"] = KeepAliveText,
        }, cancellationToken);
        if (!response.IsSuccessStatusCode)
            return AiEmbeddings.Unavailable($"moteur local indisponible ({(int)response.StatusCode})");

        var root = JsonNode.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
        // A missing or non-array entry becomes an empty vector but still counts. For example, 3
        // texts answered with 2 vectors are reported as unreadable.
        var vectors = (root?["embeddings"] as JsonArray ?? [])
            .Select(vector => (vector as JsonArray ?? []).Select(value => value!.GetValue<float>()).ToArray())
            .ToList();
        // One vector per text, or the answer is not one.
        return vectors.Count == texts.Count
            ? AiEmbeddings.Ok(vectors, root?["model"]?.GetValue<string>() ?? settings.EmbeddingModel)
            : AiEmbeddings.Unavailable("réponse illisible");
    }

    /// <summary>
    /// With 30 minutes this is "30m". The cast drops any fraction of a minute.
    /// </summary>
    static string KeepAliveText => (int)KeepAlive.TotalMinutes + "m";

    /// <summary>
    /// Trimming the trailing slash keeps a base address ending in "/" from producing a double slash
    /// before the path.
    /// </summary>
    static string Url(LocalAiSettings settings, string path) => settings.BaseUrl.TrimEnd('/') + path;

    static JsonObject Body(string model, JsonArray messages, bool stream) => new()
    {
        ["model"] = model,
        ["messages"] = messages,
        ["stream"] = stream,
        ["keep_alive"] = KeepAliveText,
    };

    /// <summary>
    /// The instruction goes as the system message; the purpose and the other fields, one
    /// "name : value" line each, as the user's. A PDF is read through its text layer when it has
    /// one, else as pictures of its pages; pictures send the request to the vision model.
    /// </summary>
    (string Model, JsonArray Messages) Messages(LocalAiSettings settings, AiRequest request, IReadOnlyList<AiToolExchange> exchanges)
    {
        var messages = new JsonArray();
        // A system message is sent only when a "consigne" field exists. That field is then left
        // out of the user text.
        if (request.Fields.TryGetValue("consigne", out var instruction))
            messages.Add(new JsonObject { ["role"] = "system", ["content"] = instruction });

        // For example, purpose "Résumer" with fields consigne = X and client = Y gives "Résumer",
        // a blank line, then "client : Y".
        var text = request.Purpose + "\n\n" + string.Join('\n', request.Fields
            .Where(field => field.Key != "consigne")
            .Select(field => $"{field.Key} : {field.Value}"));
        var images = new List<string>();
        // Null attachments are treated as none.
        foreach (var attachment in request.Attachments ?? [])
        {
            // Any attachment that is not a PDF is sent unchanged as an image.
            if (!attachment.IsPdf)
            {
                images.Add(attachment.Base64);
                continue;
            }
            var content = attachment.Content;
            // A usable text layer is appended under a "document :" heading, and no page images are
            // made for that PDF.
            if (_pdfText?.Invoke(content) is { } pdfText && !string.IsNullOrWhiteSpace(pdfText))
                text += "\n\ndocument :\n" + pdfText;
            else
                images.AddRange((_renderPages?.Invoke(content) ?? []).Select(Convert.ToBase64String));
        }

        var user = new JsonObject { ["role"] = "user", ["content"] = text };
        // The images key is added only when there is at least one image.
        if (images.Count > 0)
            user["images"] = new JsonArray(images.Select(image => (JsonNode)JsonValue.Create(image)).ToArray());
        messages.Add(user);

        // Each call already made goes back as the assistant's call and the tool's answer.
        foreach (var exchange in exchanges)
        {
            // The recorded string arguments are sent back as a JSON object of string values.
            var arguments = new JsonObject();
            foreach (var (name, value) in exchange.Call.Arguments)
                arguments[name] = value;
            messages.Add(new JsonObject
            {
                ["role"] = "assistant",
                ["content"] = string.Empty,
                ["tool_calls"] = new JsonArray(new JsonObject
                {
                    ["function"] = new JsonObject { ["name"] = exchange.Call.Name, ["arguments"] = arguments },
                }),
            });
            // A refused call sends "refusé : " and the reason. Otherwise the rows are joined by
            // line breaks, with the scope after the last row; rows a and b with scope S give "a",
            // then "b (S)".
            messages.Add(new JsonObject
            {
                ["role"] = "tool",
                ["tool_name"] = exchange.Call.Name,
                ["content"] = exchange.Result.IsRefused
                    ? "refusé : " + exchange.Result.Refusal
                    : string.Join('\n', exchange.Result.Rows) + (string.IsNullOrEmpty(exchange.Result.Scope) ? string.Empty : " (" + exchange.Result.Scope + ")"),
            });
        }

        // The vision model is used only when there are images and one is configured. Otherwise the
        // conversation model receives the images too.
        var model = images.Count > 0 && !string.IsNullOrWhiteSpace(settings.VisionModel) ? settings.VisionModel : settings.Model;
        return (model, messages);
    }

    /// <summary>The first tool call wins; without one, the message text is the answer.</summary>
    static AiToolTurn ReadTurn(string body, string askedModel)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;
            // A missing or non-string model name falls back to the model that was asked.
            var model = root.TryGetProperty("model", out var name) && name.ValueKind == JsonValueKind.String ? name.GetString() : askedModel;
            // Missing or non-integer token counts become 0. The counts are kept even when the turn
            // is unreadable.
            var input = root.TryGetProperty("prompt_eval_count", out var prompt) && prompt.TryGetInt32(out var p) ? p : 0;
            var output = root.TryGetProperty("eval_count", out var eval) && eval.TryGetInt32(out var e) ? e : 0;
            if (!root.TryGetProperty("message", out var message) || message.ValueKind != JsonValueKind.Object)
                return new AiToolTurn(null, null, model, input, output, "réponse illisible");

            // Calls lacking a function object or a name are skipped. The first complete call is
            // returned and the rest are ignored.
            if (message.TryGetProperty("tool_calls", out var calls) && calls.ValueKind == JsonValueKind.Array)
                foreach (var call in calls.EnumerateArray())
                {
                    if (!call.TryGetProperty("function", out var function) || !function.TryGetProperty("name", out var tool))
                        continue;
                    var arguments = new Dictionary<string, string>();
                    // Non-string argument values keep their raw JSON text: the number 3 becomes
                    // "3", and an object becomes its JSON.
                    if (function.TryGetProperty("arguments", out var values) && values.ValueKind == JsonValueKind.Object)
                        foreach (var property in values.EnumerateObject())
                            arguments[property.Name] = property.Value.ValueKind == JsonValueKind.String
                                ? property.Value.GetString()!
                                : property.Value.ToString();
                    return new AiToolTurn(null, new AiToolCall(tool.GetString()!, arguments), model, input, output, null);
                }

            // An empty string content is still a valid answer. Only a missing or non-string
            // content makes the turn unreadable.
            var text = message.TryGetProperty("content", out var content) && content.ValueKind == JsonValueKind.String
                ? content.GetString()
                : null;
            return new AiToolTurn(text, null, model, input, output, text is null ? "réponse illisible" : null);
        }
        catch (JsonException)
        {
            // Malformed JSON yields an unreadable turn with zero tokens and no model name.
            return new AiToolTurn(null, null, null, 0, 0, "réponse illisible");
        }
    }
}
