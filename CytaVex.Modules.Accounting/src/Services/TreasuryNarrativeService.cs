using System.Text.RegularExpressions;
using CytaVex.Ai;
using CytaVex.Formatting;
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting.Services;

/// <summary>One displayed fact line with its translated source label.</summary>
public sealed class MonthlyFactRow(MonthlyFactDto dto)
{
    public string Text { get; } = dto.Text;
    public string SourceLabel { get; } = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[dto.SourceLabelKey];
}

/// <summary>The monthly facts with the assistant paragraph; facts-only when AI is unavailable or invents figures.</summary>
public sealed class MonthlyNarrativeDto
{
    public TreasuryMonthlyFactsDto Facts { get; set; } = new();
    public string Text { get; set; } = string.Empty;
    public bool IsFactsOnly { get; set; }
}

/// <summary>The facts are computed first; only then does the assistant phrase them — and only if they tie out.</summary>
public class TreasuryNarrativeService(AiClient ai, AiGate gate,
        ITreasuryMonthlyFactsService facts)
    : ITreasuryNarrativeService
{
    private const string NarrativeModel = "claude-haiku-4-5";

    public async Task<MonthlyNarrativeDto> NarrateAsync(int year, int month,
        CancellationToken cancellationToken = default)
    {
        var monthlyFacts = await facts.FactsAsync(year, month);
        var monthLabel = new DateTime(year, month, 1).ToString("MMMM yyyy",
            FrenchTypography.French);
        // The deterministic summary is built first so every return path carries it.
        var deterministic = $"Résumé de {monthLabel} : " + string.Join(" ; ",
            monthlyFacts.Facts.Select(fact => fact.Text)) + ".";

        var result = new MonthlyNarrativeDto { Facts = monthlyFacts, Text = deterministic };
        // With no facts there is nothing to phrase, so the AI call is skipped along with the
        // unavailable case.
        if (!gate.IsAvailable || monthlyFacts.Facts.Count == 0)
        {
            result.IsFactsOnly = true;
            return result;
        }

        var answer = await ai.AskAsync(new AiRequest(
            "narratif mensuel de trésorerie",
            new Dictionary<string, string>
            {
                ["mois"] = monthLabel,
                ["faits"] = string.Join('\n', monthlyFacts.Facts.Select(fact => fact.Text)),
                ["consigne"] = "Écris en français, pour la direction, un paragraphe court (3 phrases au plus) " +
                    "qui met ces faits en perspective. RÈGLE ABSOLUE : n'utilise AUCUN chiffre qui n'est pas dans " +
                    "les faits — pas de pourcentage calculé, pas d'estimation. Rends le paragraphe seul, sans titre."
            }, Model: NarrativeModel), cancellationToken);

        // The paragraph is appended only when every number in it matches a fact; otherwise the
        // result stays facts-only with the deterministic text.
        if (answer.Succeeded && OnlyKnownNumbers(answer.Text, monthlyFacts))
            result.Text = $"{deterministic}\n\n{answer.Text.Trim()}";
        else
            result.IsFactsOnly = true;
        return result;
    }

    private static bool OnlyKnownNumbers(string text, TreasuryMonthlyFactsDto monthlyFacts)
    {
        // Known numbers come from the fact texts plus the year and month, which the paragraph may
        // name freely.
        var known = new HashSet<string>(monthlyFacts.Facts.SelectMany(fact =>
            Regex.Matches(fact.Text, @"[0-9][0-9 \u00A0\u202F., /]*[0-9]|[0-9]").Select(match => Canonical(match.Value))))
        {
            Canonical(monthlyFacts.Year.ToString()),
            Canonical(monthlyFacts.Month.ToString())
        };
        // A prose figure may round a fact: 12,875 M€ for 12 874 999,46 € is not an invention. One is the other
        // cut short or rounded up, whichever the scales.
        // A percentage has no scale to round against, so it must equal a known figure exactly.
        return Regex.Matches(text, @"([0-9][0-9 \u00A0\u202F., /]*[0-9]|[0-9])(\s*%)?")
            .All(match => match.Groups[2].Success
                ? known.Contains(Canonical(match.Value))
                : known.Any(fact => Matches(fact, Canonical(match.Value))));
    }

    private static bool Matches(string known, string candidate)
    {
        if (known == candidate)
            return true;
        // Prefix matching lets a cut figure pass, and the prefix plus one a rounded-up figure when the next digit is
        // 5 or more: canonical 12875 is 12874 plus one, rounding 1287499946.
        var (longer, shorter) = known.Length < candidate.Length ? (candidate, known) : (known, candidate);
        // A single shared digit is not accepted as a match, otherwise almost any number would pass
        // against any fact.
        return shorter.Length >= 2 && (longer.StartsWith(shorter, StringComparison.Ordinal)
            || longer.Length > shorter.Length && longer[shorter.Length] >= '5'
                && (System.Numerics.BigInteger.Parse(longer[..shorter.Length]) + 1).ToString().PadLeft(shorter.Length, '0')
                    .StartsWith(shorter, StringComparison.Ordinal));
    }

    /// <summary>
    /// Keeps digits only, so "12 874 999,46" becomes 1287499946 and the separator style stops
    /// mattering.
    /// </summary>
    private static string Canonical(string number) => new(Array.FindAll(number.ToCharArray(), char.IsDigit));
}
