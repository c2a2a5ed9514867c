/*
 * Sends requests to the Messages API over HTTP, reading the tenant's key from a delegate on every
 * call. AskAsync makes a single exchange, optionally carrying PDF or image attachments, and
 * returns the first text block. ContinueAsync drives one step of a tool-using loop: it re-sends
 * the question with every earlier result folded into the prompt text, declares the given tools,
 * and ReadTurn returns either the first tool call or the first text. Both paths share ReadUsage
 * for the reported model and token counts, and nothing is kept between calls but the client, the
 * key delegate and the default model.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using CytaVex.Modularity;

namespace CytaVex.Ai;

/// <summary>
/// Talks to the API directly: its URL, the tenant's key.
///
/// One machine on the tenant's own network, so the tenant's key goes out and
/// never passes through us. The model is a parameter rather than a constant;
/// a request may still name its own.
/// </summary>
public sealed class DirectAiProvider : IAiProvider, IAiToolUsingProvider
{
    const string Endpoint = "https://api.anthropic.com/v1/messages";

    readonly HttpClient _http;
    readonly Func<string> _apiKey;
    readonly string _model;

    /// <summary>
    /// The key is a delegate rather than a string so that it is read afresh on each call; a key
    /// saved later is used without rebuilding the provider.
    /// </summary>
    public DirectAiProvider(HttpClient http, Func<string> apiKey, string model = "claude-sonnet-5")
    {
        _http = http;
        _apiKey = apiKey;
        _model = model;
    }

    public string DisplayName => "Anthropic (votre clé)";

    public async Task<AiAnswer> AskAsync(AiRequest request, CancellationToken cancellationToken = default)
    {
        var key = _apiKey();
        // A blank key returns Unavailable before any request leaves the machine.
        if (string.IsNullOrWhiteSpace(key)) return AiAnswer.Unavailable("aucune clé enregistrée");

        // Purpose, a blank line, then one "key : value" line per field: Purpose "résumé" with
        // fields a=1 and b=2 gives "résumé\n\na : 1\nb : 2".
        var text = request.Purpose + "\n\n" + string.Join('\n', request.Fields.Select(f => $"{f.Key} : {f.Value}"));

        // Attachments go out as document or image blocks followed by the text;
        // no attachment means the message is the plain string.
        var content = request.Attachments is { Count: > 0 } attachments
            ? (object)(attachments.Select<AiAttachment, object>(attachment => attachment.IsPdf
                    ? new { type = "document", source = new { type = "base64", media_type = attachment.MediaType, data = attachment.Base64 } }
                    : new { type = "image", source = new { type = "base64", media_type = attachment.MediaType, data = attachment.Base64 } })
                .Append(new { type = "text", text })
                .ToArray())
            : text;

        // The request's own model, when set, overrides the constructor's default.
        using var message = new HttpRequestMessage(HttpMethod.Post, Endpoint)
        {
            Content = JsonContent.Create(new
            {
                model = request.Model ?? _model,
                max_tokens = 2048,
                messages = new[] { new { role = "user", content } }
            })
        };
        // The key travels in a header on purpose: a query string ends up in proxy logs
        // and in the URL the tenant's own audit records.
        message.Headers.Add("x-api-key", key);
        message.Headers.Add("anthropic-version", "2023-06-01");

        using var response = await _http.SendAsync(message, cancellationToken);
        // A 401 is told apart from other failures so the caller can report a refused key; any
        // other non-success status carries its number.
        if (response.StatusCode == HttpStatusCode.Unauthorized) return AiAnswer.Unavailable("clé refusée");
        if (!response.IsSuccessStatusCode) return AiAnswer.Unavailable($"service indisponible ({(int)response.StatusCode})");

        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        // ReadText takes the first content block with a string text; when there is none, the
        // answer is unreadable and no usage is read.
        var answer = ReadText(body);
        if (answer is null) return AiAnswer.Unavailable("réponse illisible");

        var (model, inputTokens, outputTokens) = ReadUsage(body);
        // When the body reports no model, the configured one is recorded instead.
        return AiAnswer.Ok(answer, model ?? _model, inputTokens, outputTokens);
    }

    /// <summary>
    /// The test goes through AskAsync, so a missing key, a refused key or an unreachable service
    /// comes back as the same Unavailable answers.
    /// </summary>
    public Task<AiAnswer> TestAsync(CancellationToken cancellationToken = default)
        => AskAsync(new AiRequest("test de connexion", new Dictionary<string, string>
        {
            ["question"] = "Réponds « ok »."
        }), cancellationToken);

    // Reads what the API REPORTED it used, never a figure rederived here. A
    // body that reports nothing reports zero — an unknowable cost is an honest
    // "nothing was measured", and a guessed one would be worse.
    static (string? Model, int InputTokens, int OutputTokens) ReadUsage(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;

            // A model field that is not a JSON string counts as absent.
            var model = root.TryGetProperty("model", out var name) && name.ValueKind == JsonValueKind.String ? name.GetString() : null;
            if (!root.TryGetProperty("usage", out var usage) || usage.ValueKind != JsonValueKind.Object)
                return (model, 0, 0);

            // Count gives 0 for a missing field or one that does not fit an Int32, so a partial
            // usage object still yields the figures it has.
            return (model, Count(usage, "input_tokens"), Count(usage, "output_tokens"));
        }
        catch (JsonException)
        {
            return (null, 0, 0);
        }

        static int Count(JsonElement usage, string name)
            => usage.TryGetProperty(name, out var value) && value.TryGetInt32(out var count) ? count : 0;
    }

    /// <summary>
    /// Each turn is sent alone: the caller keeps the list of exchanges and calls again after
    /// running a tool, and the whole history goes out as plain text rather than as separate
    /// messages.
    /// </summary>
    public async Task<AiToolTurn> ContinueAsync(
        AiRequest request,
        IReadOnlyList<IAiTool> tools,
        IReadOnlyList<AiToolExchange> exchanges,
        System.Threading.CancellationToken cancellationToken = default)
    {
        var key = _apiKey();
        if (string.IsNullOrWhiteSpace(key)) return new AiToolTurn(null, null, null, 0, 0, "aucune clé enregistrée");

        var text = request.Purpose + "\n\n" + string.Join('\n', request.Fields.Select(f => $"{f.Key} : {f.Value}"));

        if (exchanges.Count > 0)
        {
            // Each exchange becomes one line: a call "x" with rows ["a", "b"] and scope "s" gives
            // "x → a | b (s)", and a refused one gives "x → refusé : reason".
            text += "\n\nRésultats déjà obtenus :\n" + string.Join('\n',
                exchanges.Select(exchange => exchange.Call.Name + " → " + (exchange.Result.IsRefused
                    ? "refusé : " + exchange.Result.Refusal
                    : string.Join(" | ", exchange.Result.Rows) + " (" + exchange.Result.Scope + ")")));
        }

        // This path always sends the constructor's model, and every tool is declared with the same
        // single string property "parametres", so the tool receives whatever the model writes
        // there as one argument.
        using var message = new HttpRequestMessage(HttpMethod.Post, Endpoint)
        {
            Content = JsonContent.Create(new
            {
                model = _model,
                max_tokens = 1024,
                tools = tools.Select(tool => new
                {
                    name = tool.Name,
                    description = tool.Description,
                    input_schema = new
                    {
                        type = "object",
                        properties = new Dictionary<string, object>
                        {
                            ["parametres"] = new { type = "string", description = "Les paramètres de l'outil, en français." }
                        }
                    }
                }).ToArray(),
                messages = new[] { new { role = "user", content = text } }
            })
        };
        message.Headers.Add("x-api-key", key);
        message.Headers.Add("anthropic-version", "2023-06-01");

        using var response = await _http.SendAsync(message, cancellationToken);
        // There is no separate 401 case here; any non-success status becomes an error turn with
        // zero usage.
        if (!response.IsSuccessStatusCode) return new AiToolTurn(null, null, null, 0, 0, $"service indisponible ({(int)response.StatusCode})");

        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var (model, inputTokens, outputTokens) = ReadUsage(body);
        // ReadTurn leaves usage at zero; the with-expression fills in the model and counts from
        // ReadUsage, keeping whatever answer, call or error ReadTurn produced.
        return ReadTurn(body) with { Model = model ?? _model, InputTokens = inputTokens, OutputTokens = outputTokens };
    }

    static AiToolTurn ReadTurn(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            if (!document.RootElement.TryGetProperty("content", out var content) || content.ValueKind != JsonValueKind.Array)
                return new AiToolTurn(null, null, null, 0, 0, "réponse illisible");

            string? answer = null;
            foreach (var block in content.EnumerateArray())
            {
                var type = block.TryGetProperty("type", out var t) ? t.GetString() : null;

                // The first tool_use block returns at once, so any text before it is dropped and
                // any later tool call is ignored.
                if (type == "tool_use" && block.TryGetProperty("name", out var name))
                {
                    var arguments = new Dictionary<string, string>();
                    // Each input property is kept as its JSON text, so a nested object arrives as
                    // raw JSON in the argument.
                    if (block.TryGetProperty("input", out var input) && input.ValueKind == JsonValueKind.Object)
                        foreach (var property in input.EnumerateObject())
                            arguments[property.Name] = property.Value.ToString();

                    return new AiToolTurn(null, new AiToolCall(name.GetString()!, arguments), null, 0, 0, null);
                }

                // Only the first text block becomes the answer.
                if (type == "text" && block.TryGetProperty("text", out var t2) && answer is null)
                    answer = t2.GetString();
            }

            // With no tool call, the turn carries the first text, or no answer and no error when
            // the content held no text block.
            return new AiToolTurn(answer, null, null, 0, 0, null);
        }
        catch (JsonException)
        {
            return new AiToolTurn(null, null, null, 0, 0, "réponse illisible");
        }
    }

    static string? ReadText(string body)
    {
        try
        {
            using var document = JsonDocument.Parse(body);
            if (!document.RootElement.TryGetProperty("content", out var content) || content.ValueKind != JsonValueKind.Array) return null;

            // Blocks without a string text, such as tool calls, are skipped until one has it.
            foreach (var block in content.EnumerateArray())
                if (block.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String) return text.GetString();
        }
        catch (JsonException)
        {
        }

        return null;
    }
}
