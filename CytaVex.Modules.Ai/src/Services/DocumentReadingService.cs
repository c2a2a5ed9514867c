/*
 * Decides whether a stored document should go to the AI model for reading, and if so sends it as
 * an attachment and turns the model's JSON reply into a transcription and a short summary. Check
 * runs first and ReadAsync reuses it, so a document it refuses never reaches the model. A PDF that
 * already yields text is reported as not needing a reading. The reply then passes through Strip,
 * Parse and Validate in that order: surrounding code fences are removed, the two string fields are
 * taken out, and text too short after normalising counts as nothing read.
 */
using System.Text.Json;
using CytaVex.Ai;
using CytaVex.Files;

namespace CytaVex.Modules.Ai.Services;

/// <summary>
/// La lecture d'un document de la GED par l'IA, pour la recherche sémantique :
/// le modèle rend la transcription des pages et un court résumé.
/// </summary>
public class DocumentReadingService : IDocumentReader
{
    public const string Model = "claude-haiku-4-5";
    public const string Purpose = "lecture du contenu d'un document de la GED pour la recherche sémantique";

    /// Le volume maximal envoyé au modèle.
    public const int MaxBytes = 12 * 1024 * 1024;
    public const int MaxPages = 20;

    // Sous ce seuil, la lecture est tenue pour vide.
    private const int MinimumText = 40;
    /// <summary>
    /// A longer summary is cut to this many characters, trailing spaces are trimmed and an ellipsis
    /// is added, so a stored summary has at most 401 characters.
    /// </summary>
    private const int MaxSummary = 400;

    private readonly AiClient _ai;
    private readonly IPdfTextReader _text;
    private readonly IPdfPageRenderer _pages;

    /// <summary>
    /// Both readers are optional; Check uses them through the null-conditional operator, so a
    /// missing reader simply skips its test.
    /// </summary>
    public DocumentReadingService(AiClient ai, IPdfTextReader? text = null, IPdfPageRenderer? pages = null)
    {
        _ai = ai;
        _text = text;
        _pages = pages;
    }

    public DocumentReadingCheck Check(byte[] content, string contentType, string documentType)
    {
        if (!DocumentPrivacy.IsReadable(documentType))
        {
            return new DocumentReadingCheck(DocumentReadingNeed.Declined, "type de document jamais lu par l'IA");
        }
        if (content.Length == 0)
        {
            return new DocumentReadingCheck(DocumentReadingNeed.Declined, "document vide");
        }
        if (content.Length > MaxBytes)
        {
            return new DocumentReadingCheck(DocumentReadingNeed.Declined, "document trop volumineux");
        }
        if (DocumentMedia.MediaType(contentType) is null)
        {
            return new DocumentReadingCheck(DocumentReadingNeed.Declined, "format non lisible par l'IA");
        }
        if (DocumentMedia.IsPdf(contentType))
        {
            // The embedded-text test comes before the page count, so a long PDF that carries its
            // own text is reported as NotNeeded rather than Declined.
            if (!string.IsNullOrWhiteSpace(_text?.FullText(content)))
            {
                return new DocumentReadingCheck(DocumentReadingNeed.NotNeeded, "le document porte déjà son propre texte");
            }
            // A null renderer gives a null count and a renderer that fails returns 0; neither
            // compares greater than MaxPages, so the length limit is then skipped.
            if (_pages?.PageCount(content) > MaxPages)
            {
                return new DocumentReadingCheck(DocumentReadingNeed.Declined, "document trop long pour une lecture par l'IA");
            }
        }

        return new DocumentReadingCheck(DocumentReadingNeed.Read, null);
    }

    public async Task<DocumentReading> ReadAsync(byte[] content, string contentType, string? name,
        string documentType, CancellationToken cancellationToken = default)
    {
        var check = Check(content, contentType, documentType);
        // Declined and NotNeeded both end here as Unavailable, carrying the reason given by Check.
        if (check is not null && check.Need is not DocumentReadingNeed.Read)
        {
            return DocumentReading.Unavailable(check.Reason);
        }

        // The null-forgiving operator relies on Check having already declined any content type
        // with no media type.
        var media = DocumentMedia.MediaType(contentType)!;
        // The instruction goes under the key "consigne" and the file name, when it is not blank,
        // under "nom".
        var data = new Dictionary<string, string> { ["consigne"] = Instruction };
        if (!string.IsNullOrWhiteSpace(name))
        {
            data["nom"] = name;
        }

        var answer = await _ai.AskAsync(new AiRequest(Purpose, data, "file",
            Model: Model,
            Attachments: [AiAttachment.FromBytes(media, content)]), cancellationToken);
        // A failed call maps to Retry, while refusals and unusable answers map to Unavailable; a
        // fallback message is used when Failure is null.
        if (!answer.Succeeded)
        {
            return DocumentReading.Retry(answer.Failure ?? "lecture indisponible");
        }

        // The model name recorded on the reading is the one reported in the answer, not the
        // requested Model constant.
        return Validate(Parse(answer.Text), answer.Model);
    }

    private static DocumentReading Parse(string text)
    {
        try
        {
            // Only malformed JSON is caught here; a root that is valid JSON but not an object
            // makes Str return null for both fields, and Validate then rejects it.
            var element = JsonDocument.Parse(Strip(text)).RootElement;
            return new DocumentReading(Str(element, "texte"), Str(element, "resume"));
        }
        catch (JsonException)
        {
            return DocumentReading.Unavailable("réponse illisible du modèle");
        }
    }

    private static DocumentReading Validate(DocumentReading read, string model)
    {
        // A failure from Parse is passed on unchanged.
        if (read.Failure is not null)
        {
            return read;
        }

        // For example, a transcription that normalises to 30 characters is below MinimumText (40)
        // and is rejected.
        var substantial = DocumentText.Normalise(read.Text);
        if (substantial is null || substantial.Length < MinimumText)
        {
            return DocumentReading.Unavailable("rien de lisible sur les pages");
        }

        // With no usable summary, the normalised transcription becomes the summary and is cut to
        // MaxSummary like any other.
        var summary = DocumentText.Normalise(read.Summary) ?? substantial;
        if (summary.Length > MaxSummary)
        {
            summary = summary[..MaxSummary].TrimEnd() + "…";
        }

        return new DocumentReading(substantial, summary, model);
    }

    /// L'objet peut venir enrubanné de fences malgré l'ordre ; on le dénoue avant de lire.
    private static string Strip(string text)
    {
        var trimmed = text.Trim();
        if (!trimmed.StartsWith("```", StringComparison.Ordinal))
        {
            return trimmed;
        }
        // For "```json\n{...}\n```" the body runs from after the first newline up to the last
        // fence and is trimmed to "{...}"; with no newline, or no fence after it, the trimmed text
        // goes to Parse unchanged.
        var start = trimmed.IndexOf('\n');
        var end = trimmed.LastIndexOf("```", StringComparison.Ordinal);
        return start < 0 || end <= start ? trimmed : trimmed[(start + 1)..end].Trim();
    }

    /// Texte du champ, ou nul : un document illisible n'a pas de résumé à inventer.
    private static string? Str(JsonElement element, string name)
        => element.ValueKind == JsonValueKind.Object
           && element.TryGetProperty(name, out var value)
           && value.ValueKind == JsonValueKind.String
           && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()!.Trim()
            : null;

    /// L'instruction du modèle de lecture, en français, la langue de l'application.
    private const string Instruction = """
        Tu lis les pages d'un document d'archive d'une société immobilière ALGÉRIENNE : un procès-verbal, un contrat, une attestation, un courrier, un plan coté. Rends UNIQUEMENT un objet JSON, sans texte autour, au format :
        {"resume":string|null,"texte":string|null}
        « texte » est la TRANSCRIPTION de ce qui est écrit sur les pages, dans l'ordre : les intitulés, les noms, les numéros, les montants, les dates, les lignes de tableau. Transcris, ne reformule pas.
        « resume » dit en une ou deux phrases, en français, de quoi le document parle : sa nature, l'affaire ou le lot concerné, les parties.
        RÈGLE ABSOLUE : une page illisible vaut null. N'invente JAMAIS un nom, un montant ni une date, ne complète JAMAIS ce qui est coupé, ne devine JAMAIS ce qui est masqué.
        Les dates algériennes s'écrivent jj/mm/aaaa : 03/09/2026 est le 3 septembre 2026 — transcris-les telles qu'elles sont imprimées.
        Les montants sont en dinars, écrits « 1 234 567,89 » : transcris-les tels quels.
        """;
}
