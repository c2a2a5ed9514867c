using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CytaVex.Ai;

/// <summary>
/// Parle au proxy CytaVex, qui parle à Anthropic avec sa propre clé.
///
/// <para>Aucun document n'est lu ici : <see cref="AiRequest.Attachments"/> part tel quel.</para>
/// </summary>
public sealed class ProxyAiProvider : IAiProvider, IAiQuotaSource
{
    private readonly HttpClient _http;
    private readonly AiEndpointOptions _options;

    public ProxyAiProvider(HttpClient http, AiEndpointOptions options)
    {
        _http = http;
        _options = options;
    }

    public string DisplayName => "Anthropic (via CytaVex)";

    /// <summary>Consommation, telle que le dernier appel l'a rapportée. <see cref="AiQuota.Unlimited"/> jusque-là.</summary>
    public AiQuota Quota { get; private set; } = AiQuota.Unlimited;

    /// <summary>
    /// Dernière réponse lue comme un refus de licence. Un quota épuisé n'en fait pas partie.
    /// </summary>
    public bool IsLicenceRejected { get; private set; }

    /// <summary>
    /// Quota exhaustion is checked before the licence, so once the last recorded quota says
    /// exhausted, no request is sent, even with a valid token. Only a later response from another
    /// call (for example TestAsync) can clear it.
    /// </summary>
    public async Task<AiAnswer> AskAsync(AiRequest request, CancellationToken cancellationToken = default)
    {
        if (Quota.IsExhausted)
        {
            return AiAnswer.Unavailable("quota mensuel épuisé");
        }

        // The token is read on every call, never cached, so a licence swapped during the session
        // is used on the very next request.
        var token = _options.LicenceToken();
        if (string.IsNullOrWhiteSpace(token))
        {
            return AiAnswer.Unavailable("licence absente");
        }

        using var message = new HttpRequestMessage(HttpMethod.Post, _options.ProxyBaseUrl.TrimEnd('/') + "/v1/ask")
        {
            Content = JsonContent.Create(new
            {
                request.Purpose,
                request.Fields,
                request.Model,
                Attachments = request.Attachments?.Select(a => new { a.MediaType, a.Base64 }).ToArray(),
            }),
        };
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var response = await _http.SendAsync(message, cancellationToken);

        // Le compteur part désormais dans l'entête, aussi bien sur la réussite qu'au refus de quota — d'où la lecture
        // avant tout test de statut.
        ReadQuota(response);

        // 401 is the only status treated as a licence rejection. Any other status, including 429
        // and 5xx, clears the flag below.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            IsLicenceRejected = true;
            return AiAnswer.Unavailable("licence refusée");
        }

        IsLicenceRejected = false;

        // 429 is reported with the same note as the local exhaustion check, so the caller sees one
        // message whichever side detected it.
        if (response.StatusCode == HttpStatusCode.TooManyRequests)
        {
            return AiAnswer.Unavailable("quota mensuel épuisé");
        }

        if (!response.IsSuccessStatusCode)
        {
            return AiAnswer.Unavailable($"service indisponible ({(int)response.StatusCode})");
        }

        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        var text = ReadText(body);
        // A 2xx body without a usable string property is reported as a failure, never as an empty
        // success.
        return text is null ? AiAnswer.Unavailable("réponse illisible") : AiAnswer.Ok(text);
    }

    /// <summary>
    /// Vérifie seulement la combinaison licence plus service.
    /// </summary>
    public async Task<AiAnswer> TestAsync(CancellationToken cancellationToken = default)
    {
        var token = _options.LicenceToken();
        if (string.IsNullOrWhiteSpace(token))
        {
            return AiAnswer.Unavailable("licence absente");
        }

        using var message = new HttpRequestMessage(HttpMethod.Get, _options.ProxyBaseUrl.TrimEnd('/') + "/v1/health");
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var response = await _http.SendAsync(message, cancellationToken);
        // The health call reads the quota too, so it can refresh a quota that AskAsync refuses to
        // retry.
        ReadQuota(response);

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            IsLicenceRejected = true;
            return AiAnswer.Unavailable("licence refusée");
        }

        IsLicenceRejected = false;
        return response.IsSuccessStatusCode
            ? AiAnswer.Ok("ok")
            : AiAnswer.Unavailable($"service indisponible ({(int)response.StatusCode})");
    }

    /// <summary>
    /// Relève l'avancée du quota dans les <c>X-CytaVex-Quota-Used</c> et <c>-Limit</c>. Absents
    /// ou non numériques : on garde la mesure précédente.
    /// </summary>
    private void ReadQuota(HttpResponseMessage response)
    {
        // Both headers must parse. With only one present, the previous Quota stays intact rather
        // than being half updated.
        if (!TryHeader(response, "X-CytaVex-Quota-Used", out var used)
            || !TryHeader(response, "X-CytaVex-Quota-Limit", out var limit))
        {
            return;
        }

        Quota = new AiQuota(used, limit);
    }

    private static bool TryHeader(HttpResponseMessage response, string name, out long value)
    {
        value = 0;
        // Only the first value of a repeated header is used. A non-integer like "12.5" fails the
        // parse and leaves the quota unchanged.
        return response.Headers.TryGetValues(name, out var values)
            && long.TryParse(values.FirstOrDefault(), out value);
    }

    /// <summary>
    /// Extrait le texte d'une réponse JSON : la première des propriétés <c>text</c>,
    /// <c>answer</c> ou <c>content</c> qui soit une chaîne.
    /// </summary>
    private static string? ReadText(string body)
    {
        try
        {
            // Only objects are searched. A JSON array or string root makes TryGetProperty throw
            // InvalidOperationException, which this catch does not handle.
            var root = JsonDocument.Parse(body).RootElement;
            // Order sets precedence: if both "text" and "answer" are strings, "text" wins.
            foreach (var name in new[] { "text", "answer", "content" })
            {
                if (root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
                {
                    return value.GetString();
                }
            }
        }
        catch (JsonException)
        {
            // corps non JSON : sera recensé comme illisible plutôt que retourné brut.
        }
        return null;
    }
}
