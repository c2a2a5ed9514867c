// Stand-in for the local AI engine (Ollama-style HTTP API) that CytaVex's LocalAiProvider calls.
// No model runs here: every answer is worked out from the request itself.
//   GET  /api/tags   the configured models
//   POST /api/chat   a tool call when the last question names an offered tool, else an answer
//                    built from the last question, the tool results and the pictures it received;
//                    streamed as one JSON object per line when "stream" is true
//   POST /api/embed  one vector per input text, from the text's character trigrams

using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace LocalAiEngine;

public static class EngineServer
{
    /// <summary>The length of every vector the engine makes.</summary>
    public const int Dimensions = 256;

    /// <summary>The server, listening on <paramref name="url"/> (port 0: a free one) and serving <paramref name="models"/>.</summary>
    public static WebApplication Build(string url, IReadOnlyList<string> models)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        app.MapGet("/api/tags", () => Results.Json(new
        {
            models = models.Select(name => new { name, model = name, size = 0L }),
        }));

        app.MapPost("/api/chat", async (HttpContext context) =>
        {
            var request = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            var model = request?["model"]?.GetValue<string>();
            if (!Holds(models, model))
                return Results.Json(new { error = $"model '{model}' not found" }, statusCode: 404);

            var messages = (request["messages"] as JsonArray ?? []).OfType<JsonObject>().ToList();
            var offered = (request["tools"] as JsonArray ?? [])
                .Select(tool => tool?["function"]?["name"]?.GetValue<string>())
                .Where(name => name is not null)
                .ToList();
            var reply = Reply(messages, offered);
            var input = Words(string.Join(' ', messages.Select(message => message["content"]?.GetValue<string>())));

            if (request["stream"]?.GetValue<bool>() != true || reply.Call is not null)
                return Results.Json(Done(model, reply, input));

            // One line per word, then the closing line with the counts.
            context.Response.ContentType = "application/x-ndjson";
            foreach (var piece in reply.Text.Split(' ').Select((word, index) => index == 0 ? word : " " + word))
            {
                await context.Response.WriteAsync(new JsonObject
                {
                    ["model"] = model,
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = piece },
                    ["done"] = false,
                }.ToJsonString() + "\n");
                await context.Response.Body.FlushAsync();
            }
            var last = Done(model, reply with { Text = string.Empty }, input);
            last["eval_count"] = Words(reply.Text);
            await context.Response.WriteAsync(last.ToJsonString() + "\n");
            return Results.Empty;
        });

        app.MapPost("/api/embed", async (HttpContext context) =>
        {
            var request = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            var model = request?["model"]?.GetValue<string>();
            if (!Holds(models, model))
                return Results.Json(new { error = $"model '{model}' not found" }, statusCode: 404);

            var input = request["input"] is JsonArray texts
                ? texts.Select(text => text?.GetValue<string>() ?? string.Empty).ToList()
                : [request["input"]?.GetValue<string>() ?? string.Empty];
            return Results.Json(new { model, embeddings = input.Select(Embed) });
        });

        return app;
    }

    /// <summary>The answer of one chat turn: a call to make, or a text.</summary>
    record Turn(string Text, string Call, string Arguments);

    /// <summary>
    /// A named tool not yet called in this conversation is called, with the rest of the line that
    /// names it as its argument; otherwise the answer restates the question and what the tools and
    /// the pictures gave.
    /// </summary>
    static Turn Reply(List<JsonObject> messages, List<string> offered)
    {
        var question = messages.LastOrDefault(message => Role(message) == "user");
        var asked = question?["content"]?.GetValue<string>() ?? string.Empty;
        var called = messages
            .Where(message => Role(message) == "assistant")
            .SelectMany(message => message["tool_calls"] as JsonArray ?? [])
            .Select(call => call?["function"]?["name"]?.GetValue<string>())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var named = offered
            .Where(tool => !called.Contains(tool))
            .Select(tool => (Tool: tool, At: asked.IndexOf(tool, StringComparison.OrdinalIgnoreCase)))
            .Where(found => found.At >= 0)
            .OrderBy(found => found.At)
            .FirstOrDefault();
        if (named.Tool is not null)
        {
            var rest = asked[(named.At + named.Tool.Length)..];
            var end = rest.IndexOf('\n');
            return new Turn(string.Empty, named.Tool, (end >= 0 ? rest[..end] : rest).Trim(' ', ':', ','));
        }

        var answer = new StringBuilder("Réponse du moteur local à : ").Append(asked.Trim());
        var results = messages.Where(message => Role(message) == "tool").ToList();
        foreach (var result in results)
            answer.Append("\n").Append(result["tool_name"]?.GetValue<string>() ?? "outil")
                .Append(" → ").Append(result["content"]?.GetValue<string>());

        var pictures = (question?["images"] as JsonArray ?? []).Select(image => image?.GetValue<string>()).ToList();
        if (pictures.Count > 0)
            answer.Append("\nImages reçues : ").Append(string.Join(", ", pictures.Select(picture =>
            {
                var bytes = Convert.FromBase64String(picture ?? string.Empty);
                return $"{bytes.Length} octets (empreinte {Convert.ToHexStringLower(SHA256.HashData(bytes))[..12]})";
            })));
        return new Turn(answer.ToString(), null, null);
    }

    static JsonObject Done(string model, Turn reply, int input)
    {
        var message = new JsonObject { ["role"] = "assistant", ["content"] = reply.Text };
        if (reply.Call is not null)
            message["tool_calls"] = new JsonArray(new JsonObject
            {
                ["function"] = new JsonObject
                {
                    ["name"] = reply.Call,
                    ["arguments"] = new JsonObject { ["parametres"] = reply.Arguments },
                },
            });
        return new JsonObject
        {
            ["model"] = model,
            ["message"] = message,
            ["done"] = true,
            ["prompt_eval_count"] = input,
            ["eval_count"] = Words(reply.Text),
        };
    }

    /// <summary>
    /// Each character trigram of the lower-cased text adds one to the slot its hash falls in, and
    /// the vector is scaled to length one: texts that share wording point the same way.
    /// </summary>
    public static float[] Embed(string text)
    {
        var vector = new float[Dimensions];
        var folded = " " + text.ToLowerInvariant() + " ";
        for (var index = 0; index + 3 <= folded.Length; index++)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(folded.Substring(index, 3)));
            vector[BitConverter.ToUInt32(hash, 0) % Dimensions] += 1;
        }
        var length = MathF.Sqrt(vector.Sum(value => value * value));
        return length == 0 ? vector : vector.Select(value => value / length).ToArray();
    }

    static bool Holds(IReadOnlyList<string> models, string model)
        => model is not null && models.Any(name => name == model || name.Split(':')[0] == model || model.Split(':')[0] == name);

    static string Role(JsonObject message) => message["role"]?.GetValue<string>();

    static int Words(string text) => string.IsNullOrWhiteSpace(text) ? 0 : text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
}
