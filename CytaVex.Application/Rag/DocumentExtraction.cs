using System.Globalization;
using System.Text.RegularExpressions;

namespace CytaVex.Rag;

/// <summary>
/// The facts read out of a document's text. The default value is "nothing found": no kind, no
/// number, no amount, no date, no party and no table row.
/// </summary>
public readonly record struct ExtractedDocument
{
    private readonly IReadOnlyList<string>? _parties;
    private readonly IReadOnlyList<IReadOnlyList<string>>? _tableRows;

    public DocumentKind? DocumentKind { get; init; }
    public string? DocumentNumber { get; init; }
    public decimal? Amount { get; init; }
    public string? Currency { get; init; }
    public DateTime? DocumentDate { get; init; }
    public IReadOnlyList<string> Parties { get => _parties ?? []; init => _parties = value; }
    public IReadOnlyList<IReadOnlyList<string>> TableRows { get => _tableRows ?? []; init => _tableRows = value; }
}

/// <summary>Reads the kind, number, amount, date, parties and table rows of a document from its text.</summary>
public static partial class DocumentExtraction
{
    /// <summary>Words that name a kind, in the order they are tried: an invoice names a contract's number far less often than the reverse.</summary>
    private static readonly (DocumentKind Kind, string[] Words)[] KindWords =
    [
        (DocumentKind.Invoice, ["facture", "invoice", "فاتورة"]),
        (DocumentKind.Quote, ["devis", "quotation", "quote", "proforma", "pro forma"]),
        (DocumentKind.Receipt, ["reçu", "recu de paiement", "receipt", "quittance", "وصل"]),
        (DocumentKind.Contract, ["contrat", "contract", "bail", "convention", "عقد"]),
        (DocumentKind.IdentityDocument, ["passeport", "passport", "carte d'identité", "carte nationale", "identity card", "بطاقة التعريف"]),
    ];

    /// <summary>Labels that introduce a party of the document.</summary>
    private static readonly string[] PartyLabels =
    [
        "entre", "et", "client", "fournisseur", "vendeur", "acheteur", "bailleur", "locataire", "preneur",
        "bénéficiaire", "beneficiaire", "émetteur", "emetteur", "destinataire", "supplier", "customer", "seller",
        "buyer", "landlord", "tenant", "between", "and", "bill to", "sold to",
    ];

    [GeneratedRegex(@"(?:\bn°|\bno\.?|\bnº|\bnum(?:é|e)ro|\bnumber|\bréf(?:érence)?\.?|\bref(?:erence)?\.?)\s*[:#]?\s*([A-Z0-9][A-Z0-9\-/_.]*\d[A-Z0-9\-/_.]*)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex NumberPattern();

    // An amount with its currency after it ("12 500,00 DA") or before it ("€ 1,250.50").
    [GeneratedRegex(@"(?<value>\d{1,3}(?:[ \u00A0\u202F.,']\d{3})+(?:[.,]\d{1,2})?|\d+(?:[.,]\d{1,2})?)\s*(?<currency>DZD|DA|EUR|€|USD|\$|MAD|TND|GBP|£)(?![A-Za-z])|(?<currency>DZD|EUR|€|USD|\$|GBP|£)\s*(?<value>\d{1,3}(?:[ \u00A0\u202F.,']\d{3})+(?:[.,]\d{1,2})?|\d+(?:[.,]\d{1,2})?)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex AmountPattern();

    [GeneratedRegex(@"\b(?:total|montant|net à payer|net a payer|amount due|à payer|ttc)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex TotalPattern();

    [GeneratedRegex(@"\b(?<d>\d{1,2})[/.\-](?<m>\d{1,2})[/.\-](?<y>\d{4})\b|\b(?<y>\d{4})-(?<m>\d{2})-(?<d>\d{2})\b")]
    private static partial Regex DatePattern();

    /// <summary>
    /// The facts of <paramref name="text"/>. A <paramref name="kind"/> given by the caller (the file's
    /// format) wins over the words of the text; <paramref name="updatedUtc"/> is the date when the text
    /// carries none.
    /// </summary>
    public static ExtractedDocument Extract(string text, DocumentKind? kind = null, DateTime? updatedUtc = null)
    {
        if (string.IsNullOrWhiteSpace(text))
            return default;
        var lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var (amount, currency) = FindAmount(lines);
        return new ExtractedDocument
        {
            DocumentKind = kind ?? FindKind(text),
            DocumentNumber = NumberPattern().Match(text) is { Success: true } number ? number.Groups[1].Value.TrimEnd('.', '/', '-') : null,
            Amount = amount,
            Currency = currency,
            DocumentDate = FindDate(text) ?? updatedUtc,
            Parties = FindParties(lines),
            TableRows = lines.Select(Cells).Where(cells => cells.Count >= 3).ToList(),
        };
    }

    private static DocumentKind? FindKind(string text)
    {
        var head = text.Length > 600 ? text[..600] : text;
        foreach (var (kind, words) in KindWords)
            if (words.Any(word => head.Contains(word, StringComparison.OrdinalIgnoreCase)))
                return kind;
        return null;
    }

    /// <summary>The amount on a line that says it is the total, else the largest amount of the text.</summary>
    private static (decimal?, string?) FindAmount(string[] lines)
    {
        (decimal Value, string Currency, bool Total)? best = null;
        foreach (var line in lines)
        {
            var total = TotalPattern().IsMatch(line);
            foreach (Match match in AmountPattern().Matches(line))
            {
                if (ParseAmount(match.Groups["value"].Value) is not { } value)
                    continue;
                var candidate = (value, Currency(match.Groups["currency"].Value), total);
                if (best is null || (total && !best.Value.Total) || (total == best.Value.Total && value > best.Value.Value))
                    best = candidate;
            }
        }
        return best is { } found ? (found.Value, found.Currency) : (null, null);
    }

    private static string Currency(string symbol) => symbol.ToUpperInvariant() switch
    {
        "DA" or "DZD" => "DZD",
        "€" or "EUR" => "EUR",
        "$" or "USD" => "USD",
        "£" or "GBP" => "GBP",
        var other => other,
    };

    /// <summary>"12 500,00", "12.500,00", "12,500.00" and "12500" all read as the same number.</summary>
    private static decimal? ParseAmount(string raw)
    {
        var digits = raw.Replace(" ", "").Replace("\u00A0", "").Replace("\u202F", "").Replace("'", "");
        var lastSeparator = digits.LastIndexOfAny(['.', ',']);
        // A separator followed by one or two digits is the decimal one; every other is a thousands one.
        if (lastSeparator >= 0 && digits.Length - lastSeparator - 1 is 1 or 2)
            digits = digits[..lastSeparator].Replace(".", "").Replace(",", "") + "." + digits[(lastSeparator + 1)..];
        else
            digits = digits.Replace(".", "").Replace(",", "");
        return decimal.TryParse(digits, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value) && value > 0 ? value : null;
    }

    private static DateTime? FindDate(string text)
    {
        foreach (Match match in DatePattern().Matches(text))
        {
            var (d, m, y) = (int.Parse(match.Groups["d"].Value), int.Parse(match.Groups["m"].Value), int.Parse(match.Groups["y"].Value));
            if (y is >= 1900 and <= 2100 && m is >= 1 and <= 12 && d >= 1 && d <= DateTime.DaysInMonth(y, m))
                return new DateTime(y, m, d);
        }
        return null;
    }

    /// <summary>The names after a party label ("Locataire : Karim B."), each once, at most six.</summary>
    private static List<string> FindParties(string[] lines)
    {
        var parties = new List<string>();
        foreach (var line in lines)
        {
            var colon = line.IndexOf(':');
            if (colon <= 0 || colon == line.Length - 1)
                continue;
            var label = line[..colon].Trim().TrimEnd('.').ToLowerInvariant();
            if (!PartyLabels.Any(known => label == known || label.StartsWith(known + " ")))
                continue;
            var name = line[(colon + 1)..].Trim().TrimEnd(',', ';', '.');
            if (name.Length is >= 2 and <= 80 && !parties.Contains(name, StringComparer.OrdinalIgnoreCase))
                parties.Add(name);
            if (parties.Count == 6)
                break;
        }
        return parties;
    }

    /// <summary>A table row: cells separated by tabs, pipes or semicolons.</summary>
    private static IReadOnlyList<string> Cells(string line)
    {
        var separator = line.Contains('\t') ? '\t' : line.Contains('|') ? '|' : line.Contains(';') ? ';' : '\0';
        return separator == '\0'
            ? []
            : line.Split(separator, StringSplitOptions.TrimEntries).Where(cell => cell.Length > 0).ToList();
    }
}
