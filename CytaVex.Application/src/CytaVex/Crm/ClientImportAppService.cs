/*
 * Reads a delimited text file of clients in two separate passes that share no state. PreviewAsync
 * splits the text into lines and picks the separator from the header. It maps header cells to
 * known fields through ColumnAliases and loads every existing client's phone once. It then parses
 * each data line into an ImportRowDto, and Classify marks the row New, Invalid, Duplicate or
 * DuplicateInFile, with nothing written. ImportAsync later receives the rows back from the caller,
 * creates a client through IClientAppService for each row whose status is New, and counts skips
 * and per-line failures.
 */
using System.Globalization;
using System.Text;
using CytaVex.Domain;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Crm;

/// <summary>
/// Ajout depuis un fichier, en deux temps : on lit d'abord (rien n'est écrit, l'agent régularise la
/// liste), puis on importe ce qui a été confirmé. La détection des doublons se fait sur le téléphone,
/// normalisé.
/// </summary>
public class ClientImportAppService : AppServiceBase, IClientImportAppService
{
    /// <summary>
    /// Example: "+33 6 12 34 56 78" gives the digits 33612345678 and PhoneKey keeps the last nine,
    /// 612345678; "06 12 34 56 78" gives the same key, so a number typed with or without a prefix
    /// matches.
    /// </summary>
    private const int SignificantDigits = 9;  // 9 chiffres finaux suffisent à identifier un mobile

    /// <summary>
    /// Used only by ImportAsync; every insert goes through this service rather than through the
    /// repository.
    /// </summary>
    private readonly IClientAppService _clients;
    /// <summary>
    /// Used only by PreviewAsync, to read the Id and Phone of existing clients.
    /// </summary>
    private readonly IRepository<Client, Guid> _clientRepository;

    public ClientImportAppService(
        IClientAppService clients,
        IRepository<Client, Guid> clientRepository,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _clients = clients;
        _clientRepository = clientRepository;
    }

    /// <summary>
    /// Returns early with Problem set and no rows when the text is blank or no header cell names a
    /// first or last name column. Otherwise every non-blank line after the header yields exactly
    /// one row, whatever its status.
    /// </summary>
    public async Task<ImportPreviewDto> PreviewAsync(string fileText)
    {
        ImportPreviewDto preview = new ImportPreviewDto();
        if (string.IsNullOrWhiteSpace(fileText))
        {
            preview.Problem = "The file is empty.";
            return preview;
        }

        List<string> lines = SplitLines(fileText);
        if (lines.Count == 0)
        {
            preview.Problem = "The file is empty.";
            return preview;
        }

        // The first line is always the header, and the separator found there is reused for every
        // data line.
        char separator = DetectSeparator(lines[0]);
        List<string> header = ParseLine(lines[0], separator);

        // Le repère de colonnes vient de l'en-tête : on le calcule une fois pour tout le fichier.
        Dictionary<int, string> columnOf = new Dictionary<int, string>();
        // columnOf maps a zero-based cell index to a canonical field name; empty header cells are
        // listed neither as recognised nor as ignored.
        for (int column = 0; column < header.Count; column++)
        {
            string name = header[column].Trim();
            if (ColumnAliases.TryGetValue(name, out string? canonical))
            {
                columnOf[column] = canonical;
                preview.RecognisedColumns.Add(name);
            }
            else if (name.Length > 0)
            {
                preview.IgnoredColumns.Add(name);
            }
        }

        // A file with, for example, only phone and email columns is refused here, because at least
        // one name column must exist.
        if (!columnOf.Values.Contains("LastName") && !columnOf.Values.Contains("FirstName"))
        {
            preview.Problem = "No name column found. Expected one of: Prenom, Nom, FirstName, LastName.";
            return preview;
        }

        // Les clients existants sont lus une fois, en mémoire, et non par ligne : seuls l'Id et le
        // téléphone sont remontés de la base.
        var existing = await _clientRepository.GetAll().AsNoTracking()
            .Select(c => new { c.Id, c.Phone })
            .ToListAsync();

        // When two stored clients share a key, TryAdd keeps the first one read; a stored client
        // whose phone gives an empty key can never be matched.
        Dictionary<string, Guid> byPhone = new Dictionary<string, Guid>();
        foreach (var client in existing)
        {
            string key = PhoneKey(client.Phone);
            if (key.Length > 0)
            {
                byPhone.TryAdd(key, client.Id);
            }
        }

        // Holds the phone keys of rows already marked New, so only the first occurrence of a
        // number in the file is New.
        HashSet<string> seenInFile = new HashSet<string>();
        // Starts at index 1 to skip the header; blank lines are skipped but still advance the
        // count used for LineNumber.
        for (int lineIndex = 1; lineIndex < lines.Count; lineIndex++)
        {
            if (string.IsNullOrWhiteSpace(lines[lineIndex]))
            {
                continue;
            }

            List<string> cells = ParseLine(lines[lineIndex], separator);
            ImportRowDto row = new ImportRowDto { LineNumber = lineIndex + 1 };

            foreach ((int column, string field) in columnOf)
            {
                // A line with fewer cells than the header leaves the missing fields at their
                // defaults instead of failing.
                if (column >= cells.Count)
                {
                    continue;
                }

                string value = cells[column].Trim();
                switch (field)
                {
                    case "FirstName": row.FirstName = value; break;
                    case "LastName": row.LastName = value; break;
                    case "Phone": row.Phone = value; break;
                    case "Email": row.Email = value; break;
                    case "City": row.City = value; break;
                    // An unreadable amount becomes null and does not make the row invalid.
                    case "Budget": row.BudgetMax = ParseMoney(value); break;
                    case "Source": row.Source = ParseSource(value); break;
                    case "Notes": row.Notes = value; break;
                }
            }

            // The row is shown and checked under the name the two name columns make.
            row.FullName = $"{row.FirstName} {row.LastName}".Trim();
            // Classify reads FullName, so FullName must be set before this call.
            Classify(row, byPhone, seenInFile);
            preview.Rows.Add(row);
        }

        return preview;
    }

    /// <summary>
    /// Checks run in a fixed order and the first that fails decides the status: missing name,
    /// unusable phone, match with a stored client, then repeat within the file.
    /// </summary>
    private static void Classify(
        ImportRowDto row,
        IReadOnlyDictionary<string, Guid> byPhone,
        ISet<string> seenInFile)
    {
        if (string.IsNullOrWhiteSpace(row.FullName))
        {
            row.Status = ImportRowStatus.Invalid;
            row.Problem = "No name.";
            return;
        }

        string key = PhoneKey(row.Phone);
        if (key.Length == 0)
        {
            row.Status = ImportRowStatus.Invalid;
            row.Problem = "No usable phone number.";
            return;
        }

        if (byPhone.TryGetValue(key, out Guid existing))
        {
            row.Status = ImportRowStatus.Duplicate;
            row.ExistingClientId = existing;
            row.Problem = "Already on file.";
            return;
        }

        // Add returns false when the key is already present. Only rows that get this far record
        // their key, so Invalid and Duplicate rows never make a later row DuplicateInFile.
        if (!seenInFile.Add(key))
        {
            row.Status = ImportRowStatus.DuplicateInFile;
            row.Problem = "Appears earlier in this file.";
            return;
        }

        row.Status = ImportRowStatus.New;
    }

    /// <summary>
    /// Takes the preview rows as returned by the caller; only the Status on each row decides, and
    /// phones are not compared again here. Null or empty input returns zeroed counts.
    /// </summary>
    public async Task<ImportResultDto> ImportAsync(IReadOnlyList<ImportRowDto> rows)
    {
        ImportResultDto result = new ImportResultDto();
        if (rows is null || rows.Count == 0)
        {
            return result;
        }

        foreach (ImportRowDto row in rows)
        {
            if (row.Status != ImportRowStatus.New)
            {
                result.Skipped++;
                continue;
            }

            // Each row is created by its own call, so a failure is recorded with its line number
            // and the loop goes on to the next row.
            try
            {
                await _clients.CreateAsync(new CreateClientDto
                {
                    FirstName = row.FirstName,
                    LastName = row.LastName,
                    Phone = row.Phone,
                    Email = row.Email,
                    City = row.City,
                    BudgetMax = row.BudgetMax,
                    Source = row.Source,
                    Requirements = row.Notes
                });
                result.Created++;
            }
            catch (Exception exception)
            {
                result.Failures.Add($"Line {row.LineNumber}: {exception.Message}");
            }
        }

        return result;
    }

    private static List<string> SplitLines(string text)
    {
        // Un BOM en tête trompe le découpage des colonnes du repère.
        if (text.Length > 0 && text[0] == '\uFEFF')
        {
            text = text[1..];
        }
        // "\r\n" is replaced before a lone "\r", otherwise each Windows line end would leave an
        // extra empty line; a trailing newline leaves one empty last line, which PreviewAsync
        // skips as blank.
        return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').ToList();
    }

    /// <summary>
    /// Counts each candidate in the header line only. Tab wins only when it is strictly more
    /// frequent than both others; otherwise a comma wins only when strictly more frequent than a
    /// semicolon, so a tie or a header with none of them gives ';'.
    /// </summary>
    private static char DetectSeparator(string headerLine)
    {
        int semicolon = headerLine.Count(c => c == ';');
        int comma = headerLine.Count(c => c == ',');
        int tab = headerLine.Count(c => c == '\t');
        if (tab > semicolon && tab > comma)
        {
            return '\t';
        }
        return semicolon < comma ? ',' : ';';
    }

    /// <summary>
    /// Splits one line on the separator while honouring double quotes: separators inside quotes are
    /// kept, a doubled quote inside quotes gives one literal quote, and the enclosing quote marks
    /// are dropped. The last cell is always added, so "a;b;" gives three cells and an empty line
    /// gives one empty cell.
    /// </summary>
    private static List<string> ParseLine(string line, char separator)
    {
        List<string> cells = new List<string>();
        StringBuilder current = new StringBuilder();
        bool quoted = false;

        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else
                {
                    current.Append(c);
                }
            }
            else if (c == '"')
            {
                // A quote met anywhere outside a quoted span opens one, even in the middle of a
                // cell.
                quoted = true;
            }
            else if (c == separator)
            {
                cells.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(c);
            }
        }

        cells.Add(current.ToString());
        return cells;
    }

    /// <summary>
    /// Keeps only the digits and returns the last SignificantDigits of them, or all of them when
    /// there are fewer; blank input or input with no digit gives an empty key, which callers treat
    /// as no phone.
    /// </summary>
    private static string PhoneKey(string? phone)
    {
        if (string.IsNullOrWhiteSpace(phone))
        {
            return string.Empty;
        }

        string digits = new string(phone.Where(char.IsDigit).ToArray());
        return digits.Length > SignificantDigits ? digits[^SignificantDigits..] : digits;
    }

    /// <summary>
    /// Keeps only digits, commas and dots, so currency text, spaces and minus signs are dropped and
    /// the result is never negative; returns null when nothing remains or the cleaned text does not
    /// parse.
    /// </summary>
    private static decimal? ParseMoney(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        string normalised = new string(value.Where(c => char.IsDigit(c) || c == ',' || c == '.').ToArray());
        if (normalised.Length == 0)
        {
            return null;
        }

        // "250 000,00" → 250000 et "EUR 250.000" → 250000 : on repère le dernier séparateur comme
        // la décimale quand il y en a deux sortes, sinon c'est un séparateur de milliers.
        int commas = normalised.Count(c => c == ',');
        int dots = normalised.Count(c => c == '.');
        // Example: in "1,250.50" the last separator is a dot, so the commas go and the text parses
        // as 1250.50; "1.250,50" becomes "1250.50" the other way round.
        if (commas > 0 && dots > 0)
        {
            normalised = normalised.LastIndexOf(',') > normalised.LastIndexOf('.')
                ? normalised.Replace(".", string.Empty).Replace(',', '.')
                : normalised.Replace(",", string.Empty);
        }
        else if (commas + dots > 1)
        {
            // Several separators of a single kind, as in "1.250.000", are all removed as thousands
            // separators, giving 1250000.
            normalised = normalised.Replace(",", string.Empty).Replace(".", string.Empty);
        }
        else if (commas + dots == 1)
        {
            // Un seul séparateur : c'est celui des milliers s'il est suivi de 3 chiffres, sinon
            // la décimale. "250,000" reste ambigu — on le prend pour des milliers.
            char separator = commas == 1 ? ',' : '.';
            // decimals counts the digits after the separator: "250000,00" has 2, so the comma
            // becomes a dot and gives 250000.00; "12.5" has 1 and stays 12.5.
            int decimals = normalised.Length - normalised.IndexOf(separator) - 1;
            normalised = decimals == 3
                ? normalised.Replace(separator.ToString(), string.Empty)
                : normalised.Replace(separator, '.');
        }

        // By this point the text uses a dot as its only possible decimal point, which the
        // invariant culture reads.
        return decimal.TryParse(normalised, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal amount)
            ? amount
            : null;
    }

    /// <summary>
    /// Blank text gives Unknown, and any other text that is not recognised gives Other.
    /// </summary>
    private static ClientSource ParseSource(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return ClientSource.Unknown;
        }

        // Matches enum names case-insensitively with spaces removed, so "walk in" gives Walkin.
        if (Enum.TryParse<ClientSource>(value.Replace(" ", string.Empty), true, out ClientSource parsed))
        {
            return parsed;
        }

        // French labels are compared after trimming and lowercasing, in spellings with and without
        // accents.
        return value.Trim().ToLowerInvariant() switch
        {
            "agence" or "visite" or "passage" => ClientSource.Walkin,
            "recommandation" or "parrainage" => ClientSource.Referral,
            "telephone" or "téléphone" or "appel" => ClientSource.Phone,
            "site" or "site web" or "web" => ClientSource.Website,
            "pub" or "publicite" or "publicité" => ClientSource.Ads,
            "partenaire" => ClientSource.Partner,
            _ => ClientSource.Other
        };
    }

    // Colonnes reconnues (FR/EN), sans distinction de casse.
    private static readonly Dictionary<string, string> ColumnAliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["prenom"] = "FirstName", ["prénom"] = "FirstName", ["firstname"] = "FirstName", ["first name"] = "FirstName",
        ["nom"] = "LastName", ["lastname"] = "LastName", ["last name"] = "LastName",
        ["telephone"] = "Phone", ["téléphone"] = "Phone", ["tel"] = "Phone", ["phone"] = "Phone", ["mobile"] = "Phone", ["gsm"] = "Phone",
        ["email"] = "Email", ["e-mail"] = "Email", ["mail"] = "Email",
        ["ville"] = "City", ["city"] = "City",
        ["budget"] = "Budget", ["budget max"] = "Budget", ["budgetmax"] = "Budget",
        ["source"] = "Source", ["origine"] = "Source",
        ["notes"] = "Notes", ["note"] = "Notes", ["remarques"] = "Notes"
    };
}
