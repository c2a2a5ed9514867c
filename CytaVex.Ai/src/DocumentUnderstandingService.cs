using System.Text.Json;

namespace CytaVex.Ai;

/// <summary>
/// Lit le document déposé avec l'assistant <b>Claude Haiku 4.5</b> et n'en livre que des champs vérifiés.
///
/// <para>
/// Le choix d'Haiku est délibéré : c'est le modèle le moins cher et le plus rapide, et la lecture
/// d'un document ne demande ni de rédiger ni de raisonner — donc peu de sortie, donc peu de coût.
/// </para>
/// </summary>
public sealed class DocumentUnderstandingService : IDocumentUnderstanding, IPurchaseDocumentExtractor
{
    /// <summary>Le modèle demandé.</summary>
    public const string Model = "claude-haiku-4-5";

    /// <summary>
    /// This text is passed as the request's purpose on every call, so it is shared by all readings
    /// whatever the document turns out to be.
    /// </summary>
    public const string Purpose =
        "lecture d'un document déposé : sa nature pour le classement, et les champs d'achat si c'est une facture, un devis ou un bon de commande fournisseur";

    /// <summary>Le plafond de pages d'un PDF lu.</summary>
    public const int MaxPages = 10;

    /// <summary>Le plus gros fichier accepté : douze mébioctets.</summary>
    public const int MaxBytes = 12 * 1024 * 1024;

    /// <summary>
    /// Any rate outside these three is cleared from its line with a warning.
    /// </summary>
    private static readonly int[] AlgerianVatRates = { 19, 9, 0 };
    /// <summary>
    /// Day-first layouts follow the Algerian convention the instruction states. A month-first date
    /// such as 09/03 reads as 9 March.
    /// </summary>
    private static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "d-M-yyyy", "dd.MM.yyyy" };

    /// <summary>
    /// Ce que le modèle reçoit. On y a ajouté la nature du document et ses parties — sans quoi rien ne
    /// classe un papier déposé sous sa vraie nature.
    /// </summary>
    public static readonly string Instruction = $$"""
        Tu lis un document ALGÉRIEN déposé dans une société de promotion immobilière : une facture, un devis, un bon de commande, un contrat, un procès-verbal, un reçu, un acte. Rends UNIQUEMENT un objet JSON, sans texte autour, au format :
        {"nature":"{{string.Join("\"|\"", DocumentNatures.All)}}"|null,"confiance":"haute"|"basse","parties":[string],"programme":string|null,"lot":string|null,"expiration":"AAAA-MM-JJ"|null,"montant":number|null,"document_type":"bon_de_commande"|"facture"|"devis"|"autre","supplier":{"name":string|null,"address":string|null,"city":string|null,"country":string|null,"phone":string|null,"fax":string|null,"email":string|null,"website":string|null,"nif":string|null,"nis":string|null,"rc":string|null},"document_number":string|null,"document_date":"AAAA-MM-JJ"|null,"due_date":"AAAA-MM-JJ"|null,"subject":string|null,"execution_delay":string|null,"currency":string|null,"lines":[{"designation":string|null,"quantity":number|null,"unit":string|null,"unit_price":number|null,"vat_rate":number|null}],"total_excl_tax":number|null,"total_vat":number|null,"total_incl_tax":number|null,"retention_percent":number|null}
        « nature » classe le document pour l'archivage et vaut EXACTEMENT une de ces valeurs. « confiance » vaut « basse » dès qu'un doute subsiste : un classement douteux vaut mieux annoncé que deviné.
        « parties » liste les personnes et sociétés nommées sur le document ; « programme » et « lot » ne sont remplis que si la page les imprime.
        « document_type » ne vaut « facture », « devis » ou « bon_de_commande » QUE si le document est un document commercial ÉMIS PAR UN FOURNISSEUR. Sinon il vaut « autre », et « supplier », « lines » et tous les totaux valent null.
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

    /// <summary>
    /// These are compared without case after trimming, so "Néant" and "N/A" also read as absent.
    /// </summary>
    private static readonly HashSet<string> NothingWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "null", "nil", "none", "n/a", "na", "-", "--", "—",
        "aucun", "aucune", "néant", "neant", "non renseigné", "non renseigne", "inconnu", "illisible",
        "non spécifié", "non specifie", "vide", "empty", "unknown",
    };

    private readonly AiClient _ai;
    private readonly IPdfPageRenderer? _pages;
    private readonly IPdfTextReader? _text;
    private readonly DocumentReadCache? _cache;

    public DocumentUnderstandingService(AiClient ai, IPdfTextReader? text = null, IPdfPageRenderer? pages = null, DocumentReadCache? cache = null)
    {
        _ai = ai;
        _text = text;
        _pages = pages;
        _cache = cache;
    }

    /// <inheritdoc/>
    public void RecordDecision(Guid journalEntryId, AiDecision decision) => _ai.RecordDecision(journalEntryId, decision);

    async Task<PurchaseDocumentExtraction> IPurchaseDocumentExtractor.ReadAsync(
        byte[] content, string mediaType, string? fileName, CancellationToken cancellationToken)
        => (await ReadAsync(content, mediaType, fileName, cancellationToken)).Purchase;

    /// <inheritdoc/>
    public async Task<DocumentUnderstanding> ReadAsync(
        byte[] content,
        string mediaType,
        string? fileName = null,
        CancellationToken cancellationToken = default)
    {
        // An empty file is refused before the cache and the model are touched. No journal entry
        // exists yet, hence the empty id.
        if (content.Length == 0)
            return DocumentUnderstanding.Rejected("AiDocEmpty", Guid.Empty);

        // Un fichier de plusieurs mégaoctets vaut plusieurs milliers de jetons : c'est un facteur de coût,
        // refusé avant l'appel — jamais envoyé pour se faire refuser.
        if (content.Length > MaxBytes)
            return DocumentUnderstanding.Rejected("AiDocTooLarge", Guid.Empty);

        // The media type is compared without regard to case. Anything other than a PDF skips both
        // the page limit and text extraction.
        var isPdf = string.Equals(mediaType, "application/pdf", StringComparison.OrdinalIgnoreCase);

        // Un PDF de trop de pages se refuse avant l'appel, pas après.
        if (isPdf && _pages?.PageCount(content) is > MaxPages)
            return DocumentUnderstanding.Rejected("AiDocTooManyPages", Guid.Empty);

        // Un document déjà lu se rend depuis le cache, sans appel.
        if (_cache?.Find(content, mediaType) is { } cached)
            return cached;

        var inputs = new Dictionary<string, string> { ["consigne"] = Instruction };
        if (!string.IsNullOrWhiteSpace(fileName))
            inputs["fichier"] = fileName;

        // Text is extracted only from a PDF and only when a text reader is available. Blank text,
        // as from a scan, falls through to sending the raw file.
        var text = isPdf ? _text?.FullText(content) : null;
        var attachments = string.IsNullOrWhiteSpace(text)
            ? new[] { AiAttachment.FromBytes(mediaType, content) }
            : null;

        // Exactly one form of the document is sent: the extracted text as an input, or the file as
        // an attachment, never both.
        if (attachments is null)
            inputs["document"] = text!;
        var answer = await _ai.AskAsync(new AiRequest(
            Purpose: Purpose,
            Inputs: inputs,
            OutputName: "file",
            Model: Model,
            Attachments: attachments), cancellationToken);

        // A failed call is not cached. The rejection still carries the entry id the client
        // recorded for the attempt.
        if (!answer.Succeeded)
            return DocumentUnderstanding.Rejected("AiDocUnavailable", _ai.LastEntryId);

        // Parse never throws on malformed JSON. It returns a rejected reading, which Validate
        // passes on with the journal entry id of this call.
        var (reading, confident) = Parse(answer.Text);
        var result = Validate(reading, confident, _ai.LastEntryId);
        // Only answers the model actually gave are cached, including one that could not be parsed.
        // A failed call returns at line 125 before this point, so a later retry asks the model
        // again.
        _cache?.Keep(content, mediaType, result);
        return result;
    }

    /// <summary>Lit la réponse du modèle ; tout ce qu'il y a de douteux en est écarté.</summary>
    private static (DocumentUnderstanding, bool Confident) Parse(string text)
    {
        try
        {
            // The model's answer may be wrapped in a markdown code fence, so it is unwrapped
            // first. A value that is not valid JSON, not an object where one is read, or a number
            // too large for a decimal lands in the catch below.
            var root = JsonDocument.Parse(Strip(text)).RootElement;

            var lines = new List<ExtractedPurchaseLine>();
            // A missing or non-array "lines" yields an empty list, never null. Validate counts on
            // that when it warns about missing lines.
            if (root.TryGetProperty("lines", out var payload) && payload.ValueKind == JsonValueKind.Array)
                foreach (var line in payload.EnumerateArray())
                    lines.Add(new ExtractedPurchaseLine(
                        Str(line, "designation"),
                        Num(line, "quantity"),
                        Str(line, "unit"),
                        Num(line, "unit_price"),
                        Num(line, "vat_rate") is { } rate ? (int)rate : null));

            // Le fournisseur est le bloc « supplier » ; à défaut, les anciens champs à plat, qu'une
            // réponse plus ancienne peut encore porter.
            var header = root.TryGetProperty("supplier", out var s) && s.ValueKind == JsonValueKind.Object ? (JsonElement?)s : null;
            // The local function is static, so it cannot capture `header`. It takes the element as
            // a parameter instead.
            static string? HeaderField(string name, ref JsonElement? block) => block is { } element ? Str(element, name) : null;
            var name = HeaderField("name", ref header) ?? Str(root, "supplier_name");
            var nif = HeaderField("nif", ref header) ?? Str(root, "supplier_tax_id");
            var supplier = new ExtractedSupplier
            {
                CompanyName = name,
                CompanyAddress = HeaderField("address", ref header),
                CompanyCity = HeaderField("city", ref header),
                Country = HeaderField("country", ref header),
                Phone = HeaderField("phone", ref header),
                Fax = HeaderField("fax", ref header),
                Email = HeaderField("email", ref header),
                Website = HeaderField("website", ref header),
                Tva = nif,
                Nis = HeaderField("nis", ref header),
                CompantRegistrationNumber = HeaderField("rc", ref header),
            };

            // Tous les noms portés par la page, dans l'ordre.
            var parties = new List<string>();
            // Non-string entries are skipped and names are trimmed. Blank names are dropped, while
            // duplicates are kept in page order.
            if (root.TryGetProperty("parties", out var partiesOut) && partiesOut.ValueKind == JsonValueKind.Array)
                parties.AddRange(partiesOut.EnumerateArray()
                    .Where(party => party.ValueKind == JsonValueKind.String)
                    .Select(party => party.GetString()!.Trim())
                    .Where(party => party.Length > 0));

            // The search term and tax id come from the same reads as the supplier block. Validate
            // relies on them, not on the block, for the missing-supplier warning and the NIF
            // check.
            var fields = new PurchaseDocumentExtraction
            {
                Kind = ToKind(Str(root, "document_type")),
                SupplierSearchTerm = name,
                SupplierTaxId = nif,
                Supplier = supplier.IsEmpty ? null : supplier,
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

            // La confiance dit si le classement vaut davantage qu'un doute. L'ancienne sortie la portait
            // en anglais (« high »/« low ») : une telle lecture se relit comme telle.
            var stated = Str(root, "confiance");
            // A "confiance" field takes precedence even when it is not "haut…", so an English
            // "confidence" is then ignored. With neither field the reading counts as not
            // confident, and Validate then drops the nature.
            var confident = stated is not null
                ? stated.StartsWith("haut", StringComparison.OrdinalIgnoreCase)
                : Str(root, "confidence") is { } en && en.StartsWith("high", StringComparison.OrdinalIgnoreCase);

            // Un montant n'est compté qu'une fois par document : celui des champs sert s'il est là,
            // sinon le montant lu — on ne somme jamais les deux.
            var understanding = new DocumentUnderstanding
            {
                Purchase = fields,
                Nature = Str(root, "nature") ?? Str(root, "type"),
                Parties = parties,
                ProgramName = Str(root, "programme") ?? Str(root, "program_name"),
                LotNumber = Str(root, "lot") ?? Str(root, "lot_number"),
                Date = fields.DocumentDate ?? Date(root, "document_date"),
                ExpiryDate = Date(root, "expiration") ?? Date(root, "expiry_date"),
                Amount = fields.TotalInclTax ?? Num(root, "montant") ?? Num(root, "amount"),
            };

            return (understanding, confident);
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException or FormatException)
        {
            // The id is left empty here because Validate replaces it with the entry id of this
            // call at line 234.
            return (DocumentUnderstanding.Rejected("AiDocUnreadable", Guid.Empty), false);
        }
    }

    /// <summary>
    /// Ce qui est douteux est écarté et signalé, sans bloquer le reste de la lecture — un papier
    /// informatif reste classable sans rien des achats, et le <c>JournalEntryId</c> continue d'être livré.
    /// </summary>
    private static DocumentUnderstanding Validate(DocumentUnderstanding reading, bool confident, Guid journalEntryId)
    {
        // A rejected reading skips every check. It only takes on the real journal entry id.
        if (reading.IsRejected)
            return DocumentUnderstanding.Rejected(reading.RejectionKey, journalEntryId);

        var document = reading.Purchase;
        var warnings = new List<string>();
        // Each warning key appears at most once, however many lines or fields trigger it.
        void Drop(string key)
        {
            if (!warnings.Contains(key))
                warnings.Add(key);
        }

        // Un taux de TVA hors des taux algériens ne vaut rien.
        var lines = document.Lines.Select(line =>
        {
            // Only whole rates 19, 9 and 0 survive. A rate of 7 is cleared on its line and the
            // rest of the line is kept.
            if (line.VatRate is { } rate && !AlgerianVatRates.Contains(rate))
            {
                Drop("AiDocVatRateDropped");
                return line with { VatRate = null };
            }
            return line;
        }).ToList();

        // Le NIF algérien compte quinze chiffres, jamais davantage ; un AI ou un téléphone n'en
        // est pas un.
        var taxId = Digits(document.SupplierTaxId);
        // A value that was read but fails the 15-digit rule produces a warning. A value that was
        // never read produces none.
        if (document.SupplierTaxId is not null && taxId is null)
            Drop("AiDocTaxIdDropped");

        var supplier = document.Supplier;
        if (supplier is { } header)
        {
            // Le NIS aussi : un numéro plausible de moins vaut mieux qu'un numéro faux dans le fichier.
            var nis = Digits(header.Nis);
            if (header.Nis is not null && nis is null)
                Drop("AiDocNisDropped");

            var rc = Registration(header.CompantRegistrationNumber);
            var rcDigits = rc is null ? null : new string(rc.Where(char.IsDigit).ToArray());

            // Un RC dont les chiffres reprennent le NIF ou le NIS n'en est qu'une copie : on l'écarte.
            var duplicate = rcDigits is not null &&
                (Equals(rcDigits, taxId) || (nis is not null && Equals(rcDigits, nis)));
            // The comparison uses digits only, so "001234567890123" written with spaces or slashes
            // still counts as a copy of the NIF.
            if (duplicate)
                rc = null;
            if (header.CompantRegistrationNumber is not null && rc is null)
                Drop("AiDocRcDropped");

            // Le téléphone, le fax, le courriel et le site du fournisseur : des coordonnées plausibles
            // valent plus que rien — mais un numéro faux dans le fichier coûte autant qu'un NIF faux.
            var phone = Contact(header.Phone);
            var fax = Contact(header.Fax);
            var email = Mailbox(header.Email);
            var website = Web(header.Website);
            // One shared warning covers all four contact fields. Each one that fails is cleared on
            // its own.
            if (header.Phone is not null && phone is null || header.Fax is not null && fax is null ||
                header.Email is not null && email is null || header.Website is not null && website is null)
                Drop("AiDocSupplierContactDropped");

            supplier = header with
            {
                Tva = taxId, Nis = nis, CompantRegistrationNumber = rc,
                Phone = phone, Fax = fax, Email = email, Website = website,
            };
            if (supplier.IsEmpty)
                supplier = null;
        }

        // Une devise étrangère est signalée : on garde le montant.
        var currency = document.Currency;
        // The amounts are kept as read. Only the warning marks that they are not in dinars.
        if (currency is not null && !IsDinar(currency))
            Drop("AiDocForeignCurrency");

        // « N° FA-2026-0123 » ne livre que le code.
        var number = Reference(document.DocumentNumber);

        // Ce qui manque au document est signalé.
        if (document.Kind == PurchaseDocumentKind.Unknown)
            Drop("AiDocUnknownKind");
        if (document.SupplierSearchTerm is null)
            Drop("AiDocMissingSupplier");
        if (number is null)
            Drop("AiDocMissingNumber");
        if (document.DocumentDate is null)
            Drop("AiDocMissingDate");
        if (lines.Count == 0)
            Drop("AiDocMissingLines");

        // The check runs only when all three totals are present. The tolerance is one unit: 100000
        // + 19000 against 119000.50 passes, while against 119002 it warns.
        if (document is { TotalExclTax: { } exclTax, TotalVat: { } vat, TotalInclTax: { } inclTax }
            && Math.Abs(inclTax - (exclTax + vat)) > 1m)
        {
            Drop("AiDocTotalsMismatch");
        }

        // Lines missing a quantity or a unit price are left out of the sum. The result is a lower
        // bound, not a full subtotal.
        var summedLines = lines.Where(line => line is { Quantity: not null, UnitPrice: not null })
            .Sum(line => line.Quantity!.Value * line.UnitPrice!.Value);
        // The comparison is skipped when no line can be priced (sum zero). Otherwise 2 × 500 =
        // 1000 against a stated 1000.80 passes, and against 1050 it warns.
        if (document.TotalExclTax is { } total && summedLines != 0 && Math.Abs(total - summedLines) > 1m)
            Drop("AiDocLinesMismatch");

        var cleaned = new PurchaseDocumentExtraction
        {
            Kind = document.Kind,
            SupplierSearchTerm = document.SupplierSearchTerm,
            SupplierTaxId = taxId,
            Supplier = supplier,
            DocumentNumber = number,
            DocumentDate = document.DocumentDate,
            DueDate = document.DueDate,
            Subject = document.Subject,
            ExecutionDelay = document.ExecutionDelay,
            Currency = document.Currency,
            TotalExclTax = document.TotalExclTax,
            TotalVat = document.TotalVat,
            TotalInclTax = document.TotalInclTax,
            RetentionPercent = document.RetentionPercent,
            Lines = lines,
            Warnings = warnings,
            JournalEntryId = journalEntryId,
        };

        // Tout écarté : on le dit comme lors d'un rejet, plutôt que de livrer une coquille vide.
        var purchase = cleaned.Lines.Count == 0 && cleaned.FromDocument.Count == 0
            ? PurchaseDocumentExtraction.Rejected("AiDocEmpty", journalEntryId)
            : cleaned;

        // Une nature qui n'est pas dans notre liste close n'est pas une nature.
        var nature = confident && DocumentNatures.Holds(reading.Nature) ? reading.Nature : null;

        // The non-purchase fields come straight from Parse unchecked. Only the nature is filtered,
        // and it needs both confidence and membership in the closed list.
        return new DocumentUnderstanding
        {
            Purchase = purchase,
            Nature = nature,
            Parties = reading.Parties,
            ProgramName = reading.ProgramName,
            LotNumber = reading.LotNumber,
            Date = reading.Date,
            ExpiryDate = reading.ExpiryDate,
            Amount = reading.Amount,
            JournalEntryId = journalEntryId,
        };
    }

    /// <summary>Retire le libellé (« N° », « NUMÉRO », « # »…) qui précède le code.</summary>
    private static string? Reference(string? text)
    {
        if (text is null) return null;
        var value = text.Trim();
        if (value.Length == 0) return null;

        // Only a space or a tab splits the label from the code. "N°123", with no gap, is returned
        // whole.
        var separator = value.IndexOfAny(new[] { ' ', '\t' });
        if (separator <= 0) return value;

        var label = value[..separator].TrimEnd(':', '.').ToUpperInvariant();
        var rest = value[(separator + 1)..].TrimStart(':', '.', ' ');

        // A label with nothing after it leaves the value unchanged. Given "N° FA-12" the result is
        // "FA-12", while "FA 12" stays "FA 12" because "FA" is not a label.
        var isLabel = label is "N°" or "NO" or "Nº" or "NUM" or "NUMERO" or "NUMÉRO" or "#" or "N";
        return isLabel && rest.Length > 0 ? rest : value;
    }

    /// <summary>Le NIF comme le NIS comptent quinze chiffres et rien d'autre : un numéro de compte bancaire ou un téléphone s'y glisse parfois, et se retient alors pour rejeté.</summary>
    private static string? Digits(string? text)
    {
        if (text is null) return null;
        var digits = new string(text.Where(char.IsDigit).ToArray());
        // The digits are returned without their separators. Fourteen or sixteen digits, such as a
        // RIB or an article number, give null.
        return digits.Length == 15 ? digits : null;
    }

    /// <summary>Le RC algérien se rend « 16/00-1234567 B 12 » — registre, siège, indice : on garde la lecture telle qu'imprimée.</summary>
    private static string? Registration(string? text)
    {
        if (text is null) return null;
        var value = text.Trim();
        // Length and allowed characters are checked before the digits. Any other punctuation
        // rejects the whole value.
        if (value.Length is < 4 or > 32) return null;
        if (value.Any(c => !char.IsLetterOrDigit(c) && c is not (' ' or '-' or '.' or '/'))) return null;

        // Moins de six chiffres n'est pas un RC ; une suite de chiffres seule non plus quand elle en
        // compte quinze (un NIF ou un NIS) ou neuf à dix commençant par zéro (un téléphone).
        var digits = new string(value.Where(char.IsDigit).ToArray());
        if (digits.Length < 6) return null;
        // A bare run of digits is refused only in the NIF/NIS or phone shapes. For example,
        // "0550123456" (ten digits, leading zero) is refused, while "16/00-1234567 B 12" keeps its
        // separators and passes. `&&` binds tighter than `||`, so the leading-zero test applies
        // only to the 9–10 digit case.
        return value.Replace(" ", string.Empty).All(char.IsDigit)
            && (digits.Length == 15 || digits.Length is 9 or 10 && digits[0] == '0')
                ? null
                : value;
    }

    /// <summary>Un téléphone ou un fax : il y faut entre six et quatorze chiffres.</summary>
    private static string? Contact(string? text)
    {
        if (text is null) return null;
        var digits = text.Count(char.IsDigit);
        // The digits are counted wherever they fall, and the text is kept as written. "+213 550 12
        // 34 56" has twelve digits and is kept.
        return digits is >= 6 and <= 14 ? text.Trim() : null;
    }

    /// <summary>Un courriel : une adresse sans « @ », ou avec un espace, n'en est pas une.</summary>
    private static string? Mailbox(string? text)
    {
        if (text is null) return null;
        var value = text.Trim();
        var at = value.IndexOf('@');
        return at > 0 && value.IndexOf('.', at) > at + 1 && !value.Any(char.IsWhiteSpace) ? value : null;
    }

    /// <summary>Un site web : un nom de domaine avec point, sans espace.</summary>
    private static string? Web(string? text)
    {
        if (text is null) return null;
        var value = text.Trim();
        // This is not a URL check: any text of four or more characters with a dot and no space
        // passes.
        return value.Length >= 4 && value.Contains('.') && !value.Any(char.IsWhiteSpace) ? value : null;
    }

    /// <summary>
    /// Unrecognised or missing types map to Unknown, which Validate reports as AiDocUnknownKind.
    /// </summary>
    private static PurchaseDocumentKind ToKind(string? text) =>
        text?.Trim().ToLowerInvariant() switch
        {
            "bon_de_commande" or "bon de commande" => PurchaseDocumentKind.PurchaseOrder,
            "facture" => PurchaseDocumentKind.Invoice,
            "devis" or "proforma" => PurchaseDocumentKind.Quote,
            _ => PurchaseDocumentKind.Unknown,
        };

    /// <summary>Algérie : le dinar — son code, son symbole ou son abréviation. Un total en euros ne se transpose pas sans le cours.</summary>
    private static bool IsDinar(string currency) =>
        currency.Trim().ToUpperInvariant() is "DA" or "DZD" or "DZ" or "DINAR" or "DINARS" or "دج";

    /// <summary>
    /// If a fence opens without a closing fence after its first line, the text is returned
    /// unchanged and then fails to parse.
    /// </summary>
    private static string Strip(string text)
    {
        var value = text.Trim();
        if (!value.StartsWith("```", StringComparison.Ordinal)) return value;

        var open = value.IndexOf('\n');
        var close = value.LastIndexOf("```", StringComparison.Ordinal);
        // For "```json\n{…}\n```" only the object between the first newline and the last fence is
        // kept.
        return open >= 0 && close > open ? value[(open + 1)..close].Trim() : value;
    }

    private static string? Str(JsonElement element, string name)
    {
        // Only JSON strings count. A number given where text was expected reads as absent.
        if (!element.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.String) return null;
        var text = value.GetString()?.Trim();
        if (text is null or { Length: 0 }) return null;
        // Un champ illisible revient parfois écrit en toutes lettres (« null », « néant ») : ce n'est
        // pas une valeur.
        return NothingWords.Contains(text) ? null : text;
    }

    /// <summary>
    /// Only JSON numbers count. An amount sent as a string, such as "1 234,56", reads as absent.
    /// </summary>
    private static decimal? Num(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number ? value.GetDecimal() : null;

    private static DateTime? Date(JsonElement element, string name)
    {
        var text = Str(element, name);
        if (text is null)
            return null;

        // Only these exact layouts are accepted. "3 septembre 2026" or a two-digit year gives
        // null.
        if (!DateTime.TryParseExact(text, DateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
            return null;

        // Une année avant 1990 ou au-delà de dix ans d'ici est une lecture fausse.
        var year = parsed.Year;
        // The upper bound follows the local clock, so a date in 2036 is accepted only from 2026
        // onward.
        return year < 1990 || year > DateTime.Today.Year + 10 ? null : parsed.Date;
    }
}
