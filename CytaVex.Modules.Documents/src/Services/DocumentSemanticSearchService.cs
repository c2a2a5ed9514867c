/*
 * Searches documents by free text in two stages: a lexical score over the indexable documents,
 * then an optional AI re-ranking of the best-scoring candidates. The query is cut into lowercase
 * tokens with stop words removed. A document's score is the number of distinct tokens found in its
 * haystack. The top CandidateCount documents with a positive score become candidates, and their
 * first ResultCount form a fallback with no reasons. The AI gets the candidates as a numbered
 * list, and its JSON answer is mapped back to those positions. Any failure, empty answer or
 * skipped AI step returns the fallback.
 */
using System.Text.Json;
using CytaVex.Files.Dtos;
using CytaVex.Ai;
using CytaVex.Files;

namespace CytaVex.Modules.Documents.Services;

/// <summary>Un résultat de recherche documentaire, éventuellement justifié par l'IA.</summary>
public sealed record SemanticHit(DocumentItemDto Document, string? Reason);

/// <summary>
/// Recherche par langage naturel dans les documents : tri lexical des candidats (nom, type, propriétaire,
/// résumé IA), puis classement sémantique par l'IA quand elle est disponible — sinon le tri lexical suffit,
/// la recherche bâtiment ne dépend pas du service IA.
/// </summary>
public class DocumentSemanticSearchService : IDocumentSemanticSearchService
{
    private const string RankingModel = "claude-haiku-4-5";
    private const int CandidateCount = 30;   // ne sont classés par l'IA que les mieux placés au lexical
    /// <summary>
    /// This caps the fallback and is stated in the AI instruction, but the parsed AI ranking is not
    /// truncated by the code.
    /// </summary>
    private const int ResultCount = 10;

    private readonly AiClient _ai;
    private readonly AiGate _gate;
    private readonly IFilesService _files;

    public DocumentSemanticSearchService(AiClient ai, AiGate gate, IFilesService files)
    {
        _ai = ai;
        _gate = gate;
        _files = files;
    }

    public async Task<IReadOnlyList<SemanticHit>> SearchAsync(string query, CancellationToken cancellationToken = default)
    {
        // La recherche couvre toute la GDS : même les documents sous bail (encadrés) sont cherchables par l'utilisateur.
        var documents = (await _files.GetAllDocumentsAsync()).Where(document => DocumentPrivacy.IsIndexable(document.DocumentType)).ToList();
        // Single-character tokens are dropped. Stop words are checked before lowercasing, which
        // works because the set ignores case. For "l'attestation de la maison" the tokens are
        // "attestation" and "maison".
        var tokens = query.Split([' ', '\'', ',', '.', '«', '»', '"'], StringSplitOptions.RemoveEmptyEntries)
            .Where(token => token.Length > 1 && !StopWords.Contains(token))
            .Select(token => token.ToLowerInvariant())
            .Distinct()
            .ToList();
        // A query made only of stop words, punctuation or single letters returns nothing.
        if (tokens.Count == 0) return [];

        // The score counts tokens, not occurrences, and matching is by substring, so "maison" also
        // hits "maisonnette". OrderByDescending is stable, so tied scores keep the order returned
        // by GetAllDocumentsAsync.
        var candidates = documents
            .Select(document => new
            {
                document,
                score = tokens.Count(token => Haystack(document).Contains(token, StringComparison.OrdinalIgnoreCase))
            })
            .Where(candidate => candidate.score > 0)
            .OrderByDescending(candidate => candidate.score)
            .Take(CandidateCount)
            .Select(candidate => candidate.document)
            .ToList();
        if (candidates.Count == 0) return [];

        var fallback = candidates.Take(ResultCount).Select(document => new SemanticHit(document, null)).ToList();
        // The AI step is skipped with a single token or a single candidate, where the lexical
        // order stands.
        if (!_gate.IsAvailable || tokens.Count < 2 || candidates.Count < 2)
            return fallback;

        // The number before each line is the candidate's position in the list. The AI answers with
        // these positions. Only file name, type and owner are sent, not the AI summary used in
        // lexical scoring.
        var list = string.Join('\n', candidates.Select((document, index) =>
            $"{index} : {document.FileName} — type {document.DocumentType ?? "?"} — {document.OwnerName ?? "sans rattachement"}"));

        var answer = await _ai.AskAsync(new AiRequest(
            Query: "recherche de documents",
            Fields: new Dictionary<string, string>
            {
                ["question"] = query,
                ["documents"] = list,
                ["consigne"] = "Classe les documents les plus pertinents pour la question et rends UNIQUEMENT un JSON : " +
                               $"{{\"results\":[{{\"index\":number,\"reason\":string}}]}} — au plus {ResultCount} résultats, " +
                               "motifs courts, en excluant ce qui ne répond pas à la question."
            },
            Model: RankingModel), cancellationToken);

        if (!answer.Succeeded) return fallback;
        var ranked = ParseRanking(answer.Text, candidates);
        // An answer whose entries are all invalid, or that excludes everything, gives an empty
        // ranking. The lexical fallback is returned then, not an empty list.
        return ranked.Count > 0 ? ranked : fallback;
    }

    private static List<SemanticHit> ParseRanking(string text, IReadOnlyList<DocumentItemDto> candidates)
    {
        try
        {
            var json = text.Trim();
            // A fenced reply keeps only the text between the first newline and the last fence. For
            // "```json\n{...}\n```" this leaves "{...}".
            if (json.StartsWith("```"))
            {
                var start = json.IndexOf('\n');
                var end = json.LastIndexOf("```", StringComparison.Ordinal);
                if (start >= 0 && end > start) json = json[(start + 1)..end];
            }

            var root = JsonDocument.Parse(json.Trim()).RootElement;
            // Anything but an object with a "results" array yields an empty list, which sends the
            // caller to the fallback.
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("results", out var results) || results.ValueKind != JsonValueKind.Array)
                return [];

            var hits = new List<SemanticHit>();
            var used = new HashSet<int>();
            foreach (var item in results.EnumerateArray())
            {
                // Entries without a whole-number index are skipped. Out-of-range indexes are dropped,
                // and for a repeated index only the first occurrence is kept.
                if (item.ValueKind != JsonValueKind.Object || !item.TryGetProperty("index", out var indexElement) || indexElement.ValueKind != JsonValueKind.Number
                    || !indexElement.TryGetInt32(out var index)) continue;
                if (index < 0 || index >= candidates.Count || !used.Add(index)) continue;
                // The reason is optional, and a missing or non-string reason becomes null.
                var reason = item.TryGetProperty("reason", out var r) && r.ValueKind == JsonValueKind.String ? r.GetString() : null;
                hits.Add(new SemanticHit(candidates[index], reason));
            }

            return hits;
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static string Haystack(DocumentItemDto document)
        => $"{document.Name} {document.FileName} {document.DocumentType} {document.OwnerName} {document.AiReadSummary}";

    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "le", "la", "les", "un", "une", "des", "du", "de", "d", "l", "en", "au", "aux", "et", "ou", "sur", "dans", "pour", "avec", "the", "of", "in", "for"
    };
}
