using System.Globalization;
using CytaVex.Accounting;
using CytaVex.Modularity;
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting;

/// <summary>
/// The accounting assistant's tools — reading the figures, never
/// moving one.
/// </summary>
public static class AccountingAiTools
{
    /// <summary>
    /// The month in review — the tool and the widget of the dashboard
    /// share the one source of truth, the same monthly facts.
    /// </summary>
    /// <remarks>
    /// Réutilise <c>Permissions.Cashiers.Cashiers.View</c> faute de facts permission distincte :
    /// seuls les commandes opérationnelles ont des permissions propres, les facts passent par
    /// les permissions de la caisse qui les alimente.
    /// </remarks>
    public static IEnumerable<IAiTool> Build(
        Func<ITreasuryMonthlyFactsService> facts, Func<IInvoiceAppService> invoices)
    {
        yield return new DelegateAiTool(
            "faits_du_mois",
            "Les faits marquants d'un mois : ventes signées, encaissé, décaissé, clients passés en retard, prochaine échéance fournisseur. Paramètre : le mois, en français (« août 2026 ») — le mois courant sinon.",
            "Je relève les faits du mois",
            "Permissions.Cashiers.Cashiers.View",
            async (arguments, _) =>
            {
                // The month phrase is read only from "parametres". A missing or blank value means
                // the current month.
                var (year, month) = ParseMonth(
                    arguments.TryGetValue("parametres", out var raw) ? raw : null);
                var monthFacts = await facts().FactsAsync(year, month);
                if (monthFacts.Facts.Count == 0)
                {
                    // ParseMonth always returns a month from 1 to 12, so month - 1 is a valid
                    // index.
                    return new AiToolResult([],
                        false, $"aucun fait pour {FrenchMonths[month - 1]} {year}");
                }
                return new AiToolResult(
                    monthFacts.Facts.Select(fact => fact.Text).ToList(),
                    false, $"faits du mois, {FrenchMonths[month - 1]} {year}");
            });
        // The exercice's totals — "What have I billed this year, what is left to
        // collect" — facturé TTC, taxe et reste dû.
        yield return new DelegateAiTool(
            "totaux_exercice",
            "Les totaux d'une année : facturé TTC, taxe et reste dû, du côté ventes ou du côté achats. Répond à « combien ai-je facturé cette année, combien reste-t-il à encaisser ». Paramètres : annee (aaaa, l'année courante sinon) et sens (« ventes » ou « achats », ventes par défaut).",
            "Je consulte les totaux de l'exercice",
            "Permissions.Accounting.Invoices.View",
            async (arguments, _) =>
            {
                var year = ParseYear(Read(arguments, "annee", "année", "exercice"));
                // Missing, blank or unmatched text, including "ventes", means sales.
                var purchases = IsPurchases(Read(arguments, "sens", "direction", "parametres"));
                var direction = purchases ? InvoiceDirection.Purchase : InvoiceDirection.Sale;
                var totals = await invoices().GetYearTotalsAsync(year, direction);
                var title = $"{(purchases ? "factures d'achat" : "factures de vente")}, exercice {year}";
                // A year with nothing invoiced returns an empty result under the title rather than
                // a row of zeros.
                return totals is { Total: 0, Tax: 0, Outstanding: 0 }
                    ? new AiToolResult([], false, title)
                    : AiToolResult.FromTable(YearTotalsTable(totals, year, purchases), title);
            });
    }

    /// <summary>The year's three figures — ONE row, as the widget and the sentence.</summary>
    public static AiTable YearTotalsTable(
        InvoiceYearTotalsDto totals, int year, bool purchases)
        => new(
            ["Année", "Sens", "Facturé TTC", purchases ? "TVA déductible" : "TVA collectée", "Reste à encaisser"],
            [[
                new(year.ToString(CultureInfo.InvariantCulture)),
                new(purchases ? "Achats" : "Ventes"),
                new(AiToolFormat.Amount(totals.Total)),
                new(AiToolFormat.Amount(totals.Tax)),
                new(AiToolFormat.Amount(totals.Outstanding))]]);

    /// <summary>Purchases or sales — bought … supplier … purchase … else sales.</summary>
    public static bool IsPurchases(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;
        var lower = text.ToLower(System.Globalization.CultureInfo.InvariantCulture);
        // Substring matching, so "achats", "fournisseurs" and "purchases" all count.
        return lower.Contains("achat") || lower.Contains("fournisseur") || lower.Contains("purchase");
    }

    /// <summary>The year out of a phrase — "2026", else the current year.</summary>
    public static int ParseYear(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return DateTime.Today.Year;
        // A null separator splits on any whitespace.
        foreach (var token in text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            var trimmed = token.Trim([',', '.', ';', ':', '!', '?', ')', '(']);
            if (trimmed is { Length: 4 } && int.TryParse(trimmed, out var year) && year is >= 2000 and <= 2100)
            {
                return year;
            }
        }
        return DateTime.Today.Year;
    }

    /// <summary>The first non-blank value among its keys — null when none.</summary>
    private static string? Read(IReadOnlyDictionary<string, string> arguments, params string[] keys)
    {
        foreach (var key in keys)
        {
            // A blank value does not stop the search; the next key is tried. The value returned is
            // trimmed.
            if (arguments.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }
        return null;
    }

    /// <summary>The month of a phrase — "juillet 2026", else the current month.</summary>
    public static (int Year, int Month) ParseMonth(string? text)
    {
        var today = DateTime.Today;
        if (string.IsNullOrWhiteSpace(text))
            return (today.Year, today.Month);
        // Lowercasing first lets "Août" or "JUILLET" match the lowercase names.
        var lower = text.ToLower(System.Globalization.CultureInfo.InvariantCulture);

        // Month and year fall back separately, so "2025" alone gives the current month of 2025 and
        // "août" alone gives August of this year.
        var month = today.Month;
        // accents elided — "février" also answers "fevrier" (a user typing in chat).
        for (var i = 0; i < FrenchMonths.Length; i++)
        {
            // Months are tried in calendar order, each with and without é/û, and the first hit
            // wins: "fevrier 2026" gives 2, "mars à avril" gives 3.
            if (lower.Contains(FrenchMonths[i]) || lower.Contains(FrenchMonths[i].Replace("é", "e").Replace("û", "u")))
            {
                month = i + 1;
                break;
            }
        }
        var year = today.Year;
        foreach (var token in lower.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            // The first whitespace token that is four digits once punctuation is trimmed, and
            // within 2000–2100, is the year: "(2026)," gives 2026, while "1999" is skipped.
            var trimmed = token.Trim([',', '.', ';', ':', '!', '?', ')', '(']);
            if (trimmed is { Length: 4 } && int.TryParse(trimmed, out var value) && value is >= 2000 and <= 2100)
            {
                year = value;
                break;
            }
        }
        return (year, month);
    }

    /// <summary>
    /// The index plus one is the month number, so the order must stay January to December. Accented
    /// spellings are stored and unaccented ones derived.
    /// </summary>
    private static readonly string[] FrenchMonths =
    [
        "janvier", "février", "mars", "avril", "mai", "juin",
        "juillet", "août", "septembre", "octobre", "novembre", "décembre"
    ];
}
