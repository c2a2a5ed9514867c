/*
 * Reads a supplier purchase document (an order, invoice or quote) by sending it to an AI client,
 * and turns the model's JSON answer into a PurchaseDocumentExtraction. ReadAsync first rejects
 * input that is empty, too large or a PDF with too many pages. It then sends the PDF's text layer
 * as a field when there is one, and attaches the raw file when there is not. The answer goes
 * through Parse and then Validate. Parse maps JSON properties to typed values through Str, Num and
 * Date. Validate clears VAT rates, identifiers and contacts that fail their format checks, and
 * records a warning key for each kind of dropped value or inconsistency. Every result produced
 * after the request carries the AI client's LastEntryId, so RecordDecision can later refer to that
 * journal entry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;


namespace CytaVex.Ai;

/// <summary>
/// Implements IPurchaseDocumentExtractor with one AI call for each ReadAsync. Everything after that
/// call is static parsing and checking of the returned text.
/// </summary>
public sealed class PurchaseDocumentExtractionService : IPurchaseDocumentExtractor
{
    /// <summary>Largest PDF the service will read: twelve megabytes.</summary>
    public const int MaxBytes = 12 * 1024 * 1024;

    /// <summary>Largest PDF page count. A Bon de Commande or a facture fits.</summary>
    public const int MaxPages = 10;
    /// <summary>
    /// Model identifier sent with every request built in ReadAsync.
    /// </summary>
    public const string Model = "claude-haiku-4-5";
    /// <summary>
    /// Purpose text passed as the first AiRequest argument. It describes the reading of a
    /// supplier's order, invoice or quote.
    /// </summary>
    public const string Purpose = "lecture d'un document d'achat fournisseur (bon de commande, facture, devis)";
    /// <summary>The VAT rates the state charges, in percent.</summary>
    private static readonly int[] AlgerianVatRates = [19, 9, 0];

    /// <summary>How an algerian date is written, tried in order.</summary>
    private static readonly string[] DateFormats =
    [
        "yyyy-MM-dd", "yyyy/MM/dd",
        "dd/MM/yyyy", "d/M/yyyy",
        "dd-MM-yyyy", "d-M-yyyy", "dd.MM.yyyy",
    ];

    /// <summary>
    /// Shared AI client, also read for LastEntryId right after each AskAsync so results can name
    /// the journal entry.
    /// </summary>
    private readonly AiClient _ai;
    /// <summary>
    /// Optional. When null, no text layer is extracted and a PDF is always sent as an attachment.
    /// </summary>
    private readonly IPdfTextReader? _text;
    /// <summary>
    /// Optional. When null, the page count of a PDF is never checked.
    /// </summary>
    private readonly IPdfPageRenderer? _pages;

    /// <summary>
    /// Sent as the "consigne" field. The JSON keys it asks for (document_type, supplier, lines,
    /// total_excl_tax, …) are the exact property names Parse reads, so a change to one must be
    /// matched in the other.
    /// </summary>
    private const string Instruction =
        """
        Tu lis un document commercial ALGÉRIEN émis par un fournisseur : un bon de commande, une facture ou un devis (proforma). Rends UNIQUEMENT un objet JSON, sans texte autour, au format :
        {"document_type":"bon_de_commande"|"facture"|"devis"|"autre","supplier":{"name":string|null,"address":string|null,"city":string|null,"country":string|null,"phone":string|null,"fax":string|null,"email":string|null,"website":string|null,"nif":string|null,"nis":string|null,"rc":string|null},"document_number":string|null,"document_date":"AAAA-MM-JJ"|null,"due_date":"AAAA-MM-JJ"|null,"subject":string|null,"execution_delay":string|null,"currency":string|null,"lines":[{"designation":string|null,"quantity":number|null,"unit":string|null,"unit_price":number|null,"vat_rate":number|null}],"total_excl_tax":number|null,"total_vat":number|null,"total_incl_tax":number|null,"retention_percent":number|null}
        RÈGLE ABSOLUE : un champ illisible ou absent vaut null. N'invente JAMAIS une valeur, ne complète JAMAIS par la date du jour, ne recalcule JAMAIS un total pour le faire tomber juste.
        Le fournisseur est celui qui ÉMET le document, pas le destinataire.
        Le bloc « supplier » est son EN-TÊTE — le haut de page et le pied de page : raison sociale, adresse, ville, pays, téléphone, fax, courriel, site. N'y mets JAMAIS les coordonnées du destinataire ni celles de la banque.
        Rends la ville telle qu'elle est écrite ; ne la traduis pas, ne la corrige pas. Ne rends le pays que s'il est imprimé sur le document.
        Les dates sont écrites jj/mm/aaaa : 03/09/2026 est le 3 septembre 2026.
        Le NIF et le NIS comptent quinze chiffres chacun, et ce sont deux numéros différents. Le RC (registre de commerce) s'écrit « 16/00-1234567 B 12 ». Un numéro de téléphone, un article d'imposition (AI) ou un RIB ne sont ni un NIF, ni un NIS, ni un RC : dans le doute, null.
        Les montants sont en dinars, écrits « 1 234 567,89 » : rends des nombres simples, sans espace ni symbole. Le montant en toutes lettres n'est pas un montant à rendre.
        Ne prends pas une ligne de TVA, de timbre, de remise ou de retenue de garantie pour une ligne d'article ni pour un total.
        Les taux de TVA algériens sont 19, 9 ou 0.
        """;

    public PurchaseDocumentExtractionService(AiClient ai, IPdfTextReader? text = null, IPdfPageRenderer? pages = null)
    {
        _ai = ai;
        _text = text;
        _pages = pages;
    }

    /// <summary>
    /// Forwards to the AI client so a decision can be tied to a journal entry, such as the
    /// JournalEntryId carried on a result.
    /// </summary>
    public void RecordDecision(System.Guid journalEntryId, AiDecision decision)
        => _ai.RecordDecision(journalEntryId, decision);

    public async System.Threading.Tasks.Task<PurchaseDocumentExtraction> ReadAsync(
        byte[] content, string mediaType, string? fileName = null,
        System.Threading.CancellationToken cancellationToken = default)
    {
        // The size checks run before any call, so empty or oversize input costs no request and
        // carries no journal entry id.
        if (content.Length == 0)
        {
            return PurchaseDocumentExtraction.Rejected("AiDocEmpty");
        }
        if (content.Length > MaxBytes)
        {
            return PurchaseDocumentExtraction.Rejected("AiDocTooLarge");
        }
        // The page limit applies only when the media type is a PDF, compared without regard to
        // case.
        if (string.Equals(mediaType, "application/pdf", System.StringComparison.OrdinalIgnoreCase))
        {
            // With no renderer, the lifted comparison null > MaxPages is false, so the document
            // passes unchecked.
            if (_pages?.PageCount(content) > MaxPages)
            {
                return PurchaseDocumentExtraction.Rejected("AiDocTooManyPages");
            }
        }

        // The instruction always goes out. The file name is added only when it has visible
        // characters.
        var fields = new System.Collections.Generic.Dictionary<string, string> { ["consigne"] = Instruction };
        if (!string.IsNullOrWhiteSpace(fileName))
        {
            fields["fichier"] = fileName;
        }

        // A PDF's text layer is sent as text; without one, the model reads the file itself.
        var text = string.Equals(mediaType, "application/pdf", System.StringComparison.OrdinalIgnoreCase)
            ? _text?.FullText(content)
            : null;
        // Text is null for a non-PDF, for a missing reader, or for a blank text layer. In each of
        // those cases the raw bytes are attached under the given media type.
        AiAttachment[]? attachments = string.IsNullOrWhiteSpace(text) ? [AiAttachment.FromBytes(mediaType, content)] : null;
        if (attachments is null)
        {
            // Text is non-null here, because attachments is null only when text had non-whitespace
            // content.
            fields["document"] = text!;
        }

        var answer = await _ai.AskAsync(new AiRequest(Purpose, fields, null, null, Model, attachments), cancellationToken);
        if (!answer.Succeeded)
        {
            // A failed call is still traceable: the rejection carries the id of the journal entry
            // for that attempt.
            return PurchaseDocumentExtraction.Rejected("AiDocUnavailable", _ai.LastEntryId);
        }
        // LastEntryId is read after the await, so it refers to this request's entry.
        return Validate(Parse(answer.Text), _ai.LastEntryId);
    }

    /// <summary>
    /// Builds an extraction from the model's answer, checking only JSON value kinds. Any property
    /// that is missing, of the wrong kind or blank becomes null here, and Validate does the format
    /// checks.
    /// </summary>
    private static PurchaseDocumentExtraction Parse(string text)
    {
        try
        {
            // Strip removes a surrounding code fence first, so a fenced answer still parses.
            var root = JsonDocument.Parse(Strip(text)).RootElement;
            var lines = new System.Collections.Generic.List<ExtractedPurchaseLine>();
            if (root.TryGetProperty("lines", out var rows) && rows.ValueKind == JsonValueKind.Array)
            {
                foreach (var row in rows.EnumerateArray())
                {
                    // The VAT rate is cast to int, which truncates toward zero: 19.6 becomes 19.
                    // Validate later keeps only 19, 9 or 0.
                    lines.Add(new ExtractedPurchaseLine(
                        Str(row, "designation"),
                        Num(row, "quantity"),
                        Str(row, "unit"),
                        Num(row, "unit_price"),
                        Num(row, "vat_rate") is { } rate ? (int)rate : null));
                }
            }

            // The supplier's own header block (name, city, fax, web, NIS, …);
            // the flat supplier fields stand in for the name and the NIF.
            var header = root.TryGetProperty("supplier", out var supplier) && supplier.ValueKind == JsonValueKind.Object
                ? supplier
                : (JsonElement?)null;
            // Reads a property from the supplier object. It is null for every name when that
            // object is missing or not an object.
            System.String? Doc(string name) => header is { } element ? Str(element, name) : null;

            // The header's name and nif win. The flat supplier_name and supplier_tax_id properties
            // are read only when the header lacks them.
            var name = Doc("name") ?? Str(root, "supplier_name");
            var tva = Doc("nif") ?? Str(root, "supplier_tax_id");

            var fromDocument = new ExtractedSupplier
            {
                CompanyName = name,
                CompanyAddress = Doc("address"),
                CompanyCity = Doc("city"),
                Country = Doc("country"),
                Phone = Doc("phone"),
                Fax = Doc("fax"),
                Email = Doc("email"),
                Website = Doc("website"),
                Tva = tva,
                Nis = Doc("nis"),
                CompantRegistrationNumber = Doc("rc"),
            };

            // The same name serves as the search term. The supplier block is kept only if at least
            // one of its fields was read.
            return new PurchaseDocumentExtraction
            {
                Kind = Kind(Str(root, "document_type")),
                SupplierSearchTerm = name,
                SupplierTaxId = tva,
                Supplier = fromDocument.IsEmpty ? null : fromDocument,
                DocumentNumber = Str(root, "document_number"),
                DocumentDate = Date(root, "document_date"),
                DueDate = Date(root, "due_date"),
                Subject = Str(root, "subject"),
                ExecutionDelay = Str(root, "execution_delay"),
                Currency = Str(root, "currency"),
                TotalExclTax = Num(root, "total_excl_tax"),
                TotalVat = Num(root, "total_vat"),
                TotalInclTax = Num(root, "total_incl_tax"),
                RetentionPercent = Num(root, "retention_percent"),
                Lines = lines,
            };
        }
        // Not valid JSON, not an object where one is read, or a number too large for a decimal.
        catch (Exception exception) when (exception is JsonException or InvalidOperationException or FormatException)
        {
            // Rejected here without a journal id. Validate re-issues the rejection with the id
            // attached.
            return PurchaseDocumentExtraction.Rejected("AiDocUnreadable");
        }
    }

    /// <summary>
    /// Cleans a parsed extraction and attaches warnings and the journal entry id. A rejection
    /// passes straight through with the id added.
    /// </summary>
    private static PurchaseDocumentExtraction Validate(PurchaseDocumentExtraction read, System.Guid journalEntryId)
    {
        if (read.IsRejected)
        {
            return PurchaseDocumentExtraction.Rejected(read.RejectionKey!, journalEntryId);
        }

        var warnings = new System.Collections.Generic.List<string>();
        // Adds a key only once, keeping the order in which keys were first noted.
        void Note(string key) { if (!warnings.Contains(key)) warnings.Add(key); }

        // A VAT rate the State does not charge is no rate this document carries.
        System.Collections.Generic.List<ExtractedPurchaseLine> lines =
            [.. read.Lines.Select(line => line.VatRate is { } rate && AlgerianVatRates.Contains(rate)
                ? line
                : line with { VatRate = null })];

        // The tax id is cleaned whether it came from the header nif or the flat property, and the
        // cleaned value replaces both.
        var tva = Digits(read.SupplierTaxId);
        if (read.SupplierTaxId is not null && tva is null)
        {
            Note("AiDocTaxIdDropped");
        }

        // The supplier's own header block: digits where a NIS is asked, the
        // rc pattern where a commercial register is asked, and a number that
        // is the supplier's tax id wearing another field's name is dropped.
        var claimed = read.Supplier;
        if (claimed is { } supplierHeader)
        {
            var nis = Digits(supplierHeader.Nis);
            if (supplierHeader.Nis is not null && nis is null)
            {
                Note("AiDocNisDropped");
            }

            // The register number is compared by digits alone with the cleaned NIF and NIS. A
            // match means the same number was put under the rc label, so it is dropped.
            var rc = Registration(supplierHeader.CompantRegistrationNumber);
            var rcDigits = rc is null ? null : new string(rc.Where(char.IsDigit).ToArray());
            if (rcDigits is not null && (rcDigits == tva || rcDigits == nis))
            {
                rc = null;
            }
            // One warning covers both reasons for dropping the value: a bad format or a match with
            // another identifier.
            if (supplierHeader.CompantRegistrationNumber is not null && rc is null)
            {
                Note("AiDocRcDropped");
            }

            var phone = Contact(supplierHeader.Phone);
            var fax = Contact(supplierHeader.Fax);
            var email = Mailbox(supplierHeader.Email);
            var web = Web(supplierHeader.Website);
            // A single warning covers any of the four contact fields being dropped.
            if ((supplierHeader.Phone is not null && phone is null)
                || (supplierHeader.Fax is not null && fax is null)
                || (supplierHeader.Email is not null && email is null)
                || (supplierHeader.Website is not null && web is null))
            {
                Note("AiDocSupplierContactDropped");
            }

            // Name, address, city and country are kept exactly as read. Only the checked fields
            // are replaced with their cleaned values, which may be null.
            claimed = supplierHeader with
            {
                Tva = tva,
                Nis = nis,
                CompantRegistrationNumber = rc,
                Phone = phone,
                Fax = fax,
                Email = email,
                Website = web,
            };
            // If the cleaning emptied every field, the whole block becomes null, the same as one
            // that was never read.
            if (claimed.IsEmpty)
            {
                claimed = null;
            }
        }

        var currency = read.Currency;
        // A currency that is not the dinar is only warned about. The value is still passed
        // through.
        if (currency is not null && !IsDinar(currency))
        {
            Note("AiDocForeignCurrency");
        }

        if (read.Kind == PurchaseDocumentKind.Unknown)
        {
            Note("AiDocUnknownKind");
        }
        if (read.SupplierSearchTerm is null)
        {
            Note("AiDocMissingSupplier");
        }
        if (read.DocumentNumber is null)
        {
            Note("AiDocMissingNumber");
        }
        if (read.DocumentDate is null)
        {
            Note("AiDocMissingDate");
        }
        if (lines.Count == 0)
        {
            Note("AiDocMissingLines");
        }

        // HT plus TVA must give TTC, within a dinar of rounding.
        if (read.TotalExclTax is { } ht && read.TotalVat is { } vat && read.TotalInclTax is { } ttc
            && System.Math.Abs(ttc - (ht + vat)) > 1m)
        {
            Note("AiDocTotalsMismatch");
        }
        // Lines missing a quantity or a price are left out. For 3 × 250 and 2 × 100 the sum is
        // 950.
        var fromLines = lines.Where(line => line.Quantity is not null && line.UnitPrice is not null)
                             .Sum(line => line.Quantity!.Value * line.UnitPrice!.Value);
        // Skipped when no line yields a nonzero sum or when HT is absent. Otherwise the sum must
        // be within one dinar of the stated HT.
        if (read.TotalExclTax is { } stated && fromLines != 0 && System.Math.Abs(stated - fromLines) > 1m)
        {
            Note("AiDocLinesMismatch");
        }

        var value = new PurchaseDocumentExtraction
        {
            Kind = read.Kind,
            SupplierSearchTerm = read.SupplierSearchTerm,
            SupplierTaxId = tva,
            Supplier = claimed,
            DocumentNumber = read.DocumentNumber,
            DocumentDate = read.DocumentDate,
            DueDate = read.DueDate,
            Subject = read.Subject,
            ExecutionDelay = read.ExecutionDelay,
            Currency = read.Currency,
            TotalExclTax = read.TotalExclTax,
            TotalVat = read.TotalVat,
            TotalInclTax = read.TotalInclTax,
            RetentionPercent = read.RetentionPercent,
            Lines = lines,
            Warnings = warnings,
            JournalEntryId = journalEntryId,
        };

        // Nothing read and nothing claimed: it is not a document.
        if (value.Lines.Count == 0 && value.FromDocument.Count == 0)
        {
            // The same key as for zero-byte input, but here the rejection carries the journal
            // entry id because a call was made.
            return PurchaseDocumentExtraction.Rejected("AiDocEmpty", journalEntryId);
        }
        return value;
    }

    /// <summary>The dinar in its local and its international spelling.</summary>
    private static bool IsDinar(string currency)
    {
        // Case and outer spaces are ignored: " dzd" and "Dinars" both count as the dinar.
        var normalized = currency.Trim().ToUpperInvariant();
        return normalized is "DA" or "DZD" or "DZ" or "DINAR" or "DINARS" or "دج";
    }

    /// <summary>A National Identifier Number is fifteen digits, or nothing.</summary>
    private static string? Digits(string? text)
    {
        if (text is null)
        {
            return null;
        }
        // Every non-digit character is dropped, so spaced or dashed forms pass. Exactly fifteen
        // digits are required: fourteen or sixteen give null.
        var digits = new string(text.Where(char.IsDigit).ToArray());
        return digits.Length == 15 ? digits : null;
    }

    /// <summary>
    /// A "Registre de Commerce" in the wild too: "16/00-1234567 B 12" or
    /// "16/239-2063737-02". Kept as written; an NIF or an NIS wearing the
    /// label is refused through digit comparison in the caller.
    /// </summary>
    private static string? Registration(string? text)
    {
        if (text is null)
        {
            return null;
        }
        var value = text.Trim();
        // The trimmed value must be 4 to 32 characters long and may use only letters, digits,
        // spaces, hyphens, dots and slashes.
        if (value.Length is < 4 or > 32)
        {
            return null;
        }
        if (value.Any(c => !char.IsLetterOrDigit(c) && c is not (' ' or '-' or '.' or '/')))
        {
            return null;
        }
        var digits = new string(value.Where(char.IsDigit).ToArray());
        // Fewer than six digits cannot be a register number, so "B 12" alone is refused.
        if (digits.Length < 6)
        {
            return null;
        }
        // A number standing alone as the value itself is a tax id
        // (fifteen digits) or a number of nine or ten digits with a
        // leading zero: nobody's RC, whatever the label says.
        if (value.Replace(" ", string.Empty).All(char.IsDigit)
            && (digits.Length == 15 || (digits.Length is 9 or 10 && digits[0] == '0')))
        {
            // For example, "0123 456 789" is all digits once spaces are removed, and it has ten
            // digits with a leading zero, so it is refused. "16/00-1234567 B 12" contains other
            // characters and gets past this test.
            return null;
        }
        // Returned trimmed but otherwise as written, separators and letters included.
        return value;
    }

    /// <summary>A telephone or fax number: six to fourteen digits, however spaced.</summary>
    private static string? Contact(string? text)
    {
        if (text is null)
        {
            return null;
        }
        // Digits are counted wherever they stand. "021 12 34 56" has nine digits and is kept as
        // the trimmed original text.
        var digits = text.Count(char.IsDigit);
        return digits is >= 6 and <= 14 ? text.Trim() : null;
    }

    /// <summary>A mailbox: one "@", a domain with a dot, no spaces.</summary>
    private static string? Mailbox(string? text)
    {
        if (text is null)
        {
            return null;
        }
        var value = text.Trim();
        var at = value.IndexOf('@');
        return at > 0 && value.IndexOf('.', at) > at + 1 && !value.Any(char.IsWhiteSpace) ? value : null;
    }

    /// <summary>A web address: a host with a dot and no spaces.</summary>
    private static string? Web(string? text)
    {
        if (text is null)
        {
            return null;
        }
        var value = text.Trim();
        // A value of at least four characters with a dot and no whitespace passes, such as "x.dz".
        // No scheme is required.
        return value.Length >= 4 && value.Contains('.') && !value.Any(char.IsWhiteSpace) ? value : null;
    }

    /// <summary>
    /// Matches the instruction's type codes plus a few plain spellings, ignoring case and outer
    /// spaces. Anything else, or null, becomes Unknown, which Validate warns about.
    /// </summary>
    private static PurchaseDocumentKind Kind(string? text) => text?.Trim().ToLowerInvariant() switch
    {
        "bon_de_commande" or "bon de commande" => PurchaseDocumentKind.PurchaseOrder,
        "facture" => PurchaseDocumentKind.Invoice,
        "devis" or "proforma" => PurchaseDocumentKind.Quote,
        _ => PurchaseDocumentKind.Unknown,
    };

    /// <summary>
    /// A fenced answer loses its first line (the fence and any language tag) and everything from
    /// the last fence on. If it has no newline or no closing fence, the text is returned as it is
    /// and JsonDocument.Parse then fails.
    /// </summary>
    private static string Strip(string text)
    {
        var trimmed = text.Trim();
        if (!trimmed.StartsWith("```", System.StringComparison.Ordinal))
        {
            return trimmed;
        }
        var start = trimmed.IndexOf('\n');
        var end = trimmed.LastIndexOf("```", System.StringComparison.Ordinal);
        return start >= 0 && end > start ? trimmed[(start + 1)..end].Trim() : trimmed;
    }

    /// <summary>
    /// Only JSON strings count, so an identifier returned as a JSON number reads as null. The
    /// result is trimmed.
    /// </summary>
    private static string? Str(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
           && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()!.Trim()
            : null;

    /// <summary>
    /// Only JSON numbers count, so a string such as "1 234,56" reads as null. A number too large
    /// for a decimal throws FormatException, which Parse catches.
    /// </summary>
    private static decimal? Num(JsonElement element, string name)
        => element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number
            ? value.GetDecimal()
            : null;

    /// <summary>
    /// Tries each pattern in DateFormats under the invariant culture, so day-first text with
    /// slashes, dashes or dots parses as day, month and year.
    /// </summary>
    private static System.DateTime? Date(JsonElement element, string name)
    {
        var text = Str(element, name);
        if (text is null)
        {
            return null;
        }
        if (!System.DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var date))
        {
            return null;
        }
        // A year before 1990 or more than ten years ahead is not a date of this ledger.
        var year = date.Year;
        // The upper bound follows today's year, so the accepted range moves forward with the
        // clock. The time of day is dropped.
        return year >= 1990 && year <= System.DateTime.Today.Year + 10 ? date.Date : null;
    }
}
