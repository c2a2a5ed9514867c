/*
 * Runs a small JSON server on HttpListener. Start opens the listener and launches a background
 * accept loop, which hands each request to AnswerAsync on its own task. AnswerAsync checks the
 * optional bearer token, serves the route list on GET /, and matches a contribution by route and
 * method, ignoring case and surrounding slashes. It runs the match in a fresh service scope, with
 * either the raw body or the query string. Every answer, errors included, goes through WriteAsync,
 * and Dispose stops the listener, which ends the loop.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using CytaVex.Modularity;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Integration;

/// <summary>
/// The opt-in local HTTP API (<c>Integration:Api:*</c>): serves the modules'
/// <see cref="ApiContribution"/>s on <c>http://localhost:{port}/{route}</c>, each request in a
/// service scope of its own, the answer as JSON. With a token set, a request must carry it as
/// <c>Authorization: Bearer {token}</c>. <c>GET /</c> lists the routes and their descriptions.
/// </summary>
public sealed class LocalApiHost : IDisposable
{
    /// <summary>
    /// Web defaults give camelCase property names in the JSON written.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly IServiceProvider _services;
    private readonly IReadOnlyList<ApiContribution> _contributions;
    private readonly Action<string, Exception?> _log;
    private readonly string? _token;
    private readonly HttpListener _listener = new();

    public LocalApiHost(IServiceProvider services, IReadOnlyList<ApiContribution> contributions, int port,
        Action<string, Exception?> log, string? token)
    {
        _services = services;
        _contributions = contributions;
        _log = log;
        // A blank token counts as no token, so no Authorization header is required at all.
        _token = string.IsNullOrWhiteSpace(token) ? null : token;
        Port = port;
        // Only the "localhost" host name is registered as a prefix.
        _listener.Prefixes.Add($"http://localhost:{port}/");
    }

    public int Port { get; }

    public void Start()
    {
        // Any failure to open the port, such as the port already being in use, is thrown to the
        // caller of Start.
        _listener.Start();
        _log($"Local API listening on http://localhost:{Port}/ ({_contributions.Count} routes)", null);
        // The loop is not awaited; it handles its own errors.
        _ = Task.Run(AcceptLoopAsync);
    }

    private async Task AcceptLoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            catch (HttpListenerException exception)
            {
                // Any other accept failure is logged, and the loop keeps listening.
                _log("Local API: accepting a request failed", exception);
                continue;
            }

            // Each request runs on its own task, so a slow handler does not hold up accepting the
            // next one.
            _ = Task.Run(() => AnswerAsync(context));
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        try
        {
            // An exact, case-sensitive header comparison. It runs before routing, so even GET /
            // needs the token.
            if (_token is not null && request.Headers["Authorization"] != $"Bearer {_token}")
            {
                await WriteAsync(context, HttpStatusCode.Unauthorized, new { error = "Missing or wrong token." });
                return;
            }

            // A path of "/clients/list/" becomes "clients/list" and is compared against routes
            // trimmed the same way.
            var route = request.Url!.AbsolutePath.Trim('/');
            // The route list is served only for GET. Another method on the root falls through to
            // route matching.
            if (route.Length == 0 && request.HttpMethod == "GET")
            {
                await WriteAsync(context, HttpStatusCode.OK,
                    _contributions.Select(c => new { route = c.Route, method = c.Method, description = c.Description }));
                return;
            }

            // If two contributions share a route and method, the first in the list wins.
            var contribution = _contributions.FirstOrDefault(c =>
                string.Equals(c.Route.Trim('/'), route, StringComparison.OrdinalIgnoreCase)
                && string.Equals(c.Method, request.HttpMethod, StringComparison.OrdinalIgnoreCase));
            if (contribution is null)
            {
                await WriteAsync(context, HttpStatusCode.NotFound, new { error = $"No route {request.HttpMethod} /{route}." });
                return;
            }

            // The scope lives until the end of the try block, after the answer has been written.
            using var scope = _services.CreateScope();
            object? result;
            // BodyHandler takes precedence. Otherwise Handler is assumed to be set; a contribution
            // with neither throws and is answered with 500.
            if (contribution.BodyHandler is not null)
            {
                // The body is read with the request's declared encoding, or UTF-8 when none is
                // given.
                using var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8);
                result = await contribution.BodyHandler(scope.ServiceProvider, await reader.ReadToEndAsync());
            }
            else
            {
                // Query parameters without a key are dropped. A repeated key arrives as one
                // comma-joined value, so "?id=1&id=2" gives "1,2".
                var query = request.QueryString.AllKeys.Where(key => key is not null)
                    .ToDictionary(key => key!, key => request.QueryString[key]!, StringComparer.OrdinalIgnoreCase);
                result = await contribution.Handler!(scope.ServiceProvider, query);
            }

            await WriteAsync(context, HttpStatusCode.OK, result);
        }
        catch (Exception exception)
        {
            // The exception is logged, and its message is also returned to the caller as the error
            // text.
            _log($"Local API: {request.HttpMethod} {request.Url?.AbsolutePath} failed", exception);
            // Writing can fail if the client has gone or the response is already closed; that
            // failure is swallowed.
            try { await WriteAsync(context, HttpStatusCode.InternalServerError, new { error = exception.Message }); }
            catch (Exception) { /* the caller is gone */ }
        }
    }

    private static async Task WriteAsync(HttpListenerContext context, HttpStatusCode status, object? body)
    {
        // A null result is serialized as the JSON literal null.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(body, Json);
        context.Response.StatusCode = (int)status;
        context.Response.ContentType = "application/json; charset=utf-8";
        // The content length is set before writing, so the whole body goes out with a known size,
        // and Close ends the response.
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    public void Dispose()
    {
        // Stop is called only while listening, and Close then releases the listener.
        if (_listener.IsListening) _listener.Stop();
        _listener.Close();
    }
}
