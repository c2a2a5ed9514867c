using System.Globalization;

namespace CytaVex.Accounting;

/// <summary>Une ligne du relevé bancaire (CSV : Date;Libellé;Montant — date au format français ou ISO, montant signé, séparateur « ; » ou « , »).</summary>
public class BankStatementLine
{
   public DateTime Date { get; set; }
   public string Label { get; init; } = string.Empty;
   public decimal Amount { get; set; }
}

/// <summary>Une écriture du journal Banque du grand livre : le mouvement réel du compte 512.</summary>
public class BankBookLine
{
   public Guid Id { get; init; }
   public DateTime Date { get; set; }
   public string Label { get; init; } = string.Empty;
   public decimal Amount { get; set; }
}

public class ReconciliationMatch
{
   public required BankStatementLine Statement { get; init; }
   public required BankBookLine Book { get; init; }
   /// <summary>La signature stable de la ligne de relevé (date | montant | libellé normalisé, suivie du rang en cas de doublon) : la clé qui la désigne déjà pointée au prochain passage.</summary>
   public string Fingerprint { get; set; }
}

public class ReconciliationResult
{
   public List<ReconciliationMatch> Matched { get; } = [];
   /// <summary>Reçus en banque mais absents de la comptabilité : des mouvements à saisir.</summary>
   public List<BankStatementLine> OnlyOnStatement { get; } = [];
   /// <summary>Écrits dans la comptabilité mais absents du relevé.</summary>
   public List<BankBookLine> OnlyInBooks { get; } = [];
}

public static class BankReconciliation
{
   /// <summary>Lit un relevé CSV : Date;Libellé;Montant (date au format français ou ISO, montant au format français ou anglais, séparateur « ; » ou « , »). Les lignes illisibles sont passées.</summary>
   public static List<BankStatementLine> ParseCsv(string text)
   {
      var result = new List<BankStatementLine>();
      foreach (var raw in text.Split('\n'))
      {
         // TrimEnd('\r') follows Trim, which already strips it; both CRLF and LF files parse.
         var line = raw.Trim().TrimEnd('\r');
         if (line.Length == 0)
         {
            continue;
         }
         // A line holding any semicolon is split on semicolons, so commas inside its label or
         // amount survive.
         var separator = line.Contains(';') ? ';' : ',';
         var cells = line.Split(separator);
         // With a comma separator, a decimal comma splits the amount in two: the last two cells are rejoined.
         if (separator == ',' && cells.Length > 3 && IsDigits(cells[^1].Trim().TrimEnd('"')) && IsDigits(cells[^2].Trim().TrimStart('"').TrimStart('-', '+')))
         {
            cells = [.. cells[..^2], cells[^2] + "," + cells[^1]];
         }
         // The amount is the last cell and the label everything between, so a header or malformed
         // line is skipped silently.
         if (cells.Length < 2 || !TryParseDate(cells[0].Trim(), out var date) || !TryParseAmount(cells[^1].Trim(), out var amount))
         {
            continue;
         }
         // Middle cells are rejoined with spaces, so a comma-separated label loses its commas.
         result.Add(new BankStatementLine { Date = date, Label = string.Join(" ", cells[1..^1]).Trim().Trim('"'), Amount = amount });
      }
      return result;
   }

   private static bool IsDigits(string value)
   {
      return value.Length > 0 && value.All(char.IsAsciiDigit);
   }

   private static bool TryParseDate(string value, out DateTime date)
   {
      // Exact formats only; dates with time or two-digit years are rejected.
      return DateTime.TryParseExact(value.Trim('"'), ["dd/MM/yyyy", "yyyy-MM-dd", "dd-MM-yyyy", "dd.MM.yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
   }

   private static bool TryParseAmount(string value, out decimal amount)
   {
      var text = value.Trim('"').Replace(" ", "").Replace("\u00A0", "");
      // La virgule seule est décimale ; quand point et virgule coexistent, le dernier des deux est le séparateur décimal.
      text = text.Contains(',') && text.Contains('.')
         ? text.LastIndexOf('.') > text.LastIndexOf(',') ? text.Replace(",", "") : text.Replace(".", "").Replace(',', '.')
         : text.Replace(',', '.');
      return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
   }

   /// <summary>L’empreinte d’une ligne de relevé : date + montant + libellé normalisé (espaces et tabulations écrasés, casse ignorée) — stable d’un relevé à l’autre.</summary>
   public static string Fingerprint(BankStatementLine line)
   {
      var label = string.Join(' ', line.Label.ToUpperInvariant().Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries));
      // Amount uses two fixed decimals, so 12.5 and 12.50 give the same key.
      return $"{line.Date:yyyyMMdd}|{line.Amount.ToString("0.00", CultureInfo.InvariantCulture)}|{label}";
   }

   /// <summary>L’empreinte de chaque ligne d’un relevé, dans l’ordre dans lequel il est lu : deux mouvements identiques (même date, même montant, même libellé) gardent chacun une clé, rang compris tant que le relevé retombe de haut en bas sur le même ordre.</summary>
   public static Dictionary<BankStatementLine, string> Fingerprints(IEnumerable<BankStatementLine> statement)
   {
      var occurrences = new Dictionary<string, int>();
      var result = new Dictionary<BankStatementLine, string>();
      foreach (var line in statement)
      {
         var key = Fingerprint(line);
         occurrences[key] = occurrences.TryGetValue(key, out var seen) ? seen + 1 : 1;
         // The first occurrence keeps the bare key and later ones get "|2", "|3"; reordering
         // duplicates in a new file swaps their keys.
         result[line] = occurrences[key] == 1 ? key : $"{key}|{occurrences[key]}";
      }
      return result;
   }

   /// <summary>Rapproche le relevé des écritures du compte bancaire : même montant et date à quelques jours près, au plus proche en date. Restent d’un côté les mouvements à saisir, de l’autre les écritures absentes du relevé.</summary>
   public static ReconciliationResult Match(IEnumerable<BankStatementLine> statement, IEnumerable<BankBookLine> books, int dateToleranceDays = 4)
   {
      var result = new ReconciliationResult();
      // Each book line can be matched only once; it is removed on use.
      var remaining = books.ToList();
      // Statement lines are processed by date, so earlier ones claim nearby book lines first.
      foreach (var line in statement.OrderBy(l => l.Date))
      {
         // Amounts must be exactly equal, with the sign included.
         var match = remaining.Where(b => b.Amount == line.Amount && Math.Abs((b.Date.Date - line.Date.Date).Days) <= dateToleranceDays)
            .OrderBy(b => Math.Abs((b.Date.Date - line.Date.Date).Days)).FirstOrDefault();
         if (match is null)
         {
            result.OnlyOnStatement.Add(line);
         }
         else
         {
            remaining.Remove(match);
            result.Matched.Add(new ReconciliationMatch { Statement = line, Book = match });
         }
      }
      result.OnlyInBooks.AddRange(remaining.OrderBy(b => b.Date));
      return result;
   }
}
