/*
 * Runs the review over one date range. ReviewAsync loads the entries that are not reversed, sorted
 * by date, along with an account map keyed by id and the stored policy. It passes the same entry
 * list and map to five rule generators and, when the gate allows, to the assistant pass. It then
 * removes every alert whose (entry, rule) pair was justified through JustifyAsync and sorts the
 * rest. Every generator builds its alerts through Alert, so each alert's amount and citation come
 * from the same debit total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CytaVex.Ai;
using CytaVex.Accounting;
using CytaVex.Company;
using CytaVex.Formatting;

namespace CytaVex.Modules.Accounting.Services;

/// <summary>
/// The service layer of the ledger's intelligent review. A deterministic pass computes the
/// objective rules: balance, class-1 accounts touched by the bank, cash, sales or purchase
/// journals, VAT against the legal rates (19 % / 9 %), probable duplicates (same journal, same
/// description, same amount within a window of days), and amount outliers against the journal's
/// median. The semantic pass asks the assistant whether a description contradicts its accounts
/// and expects strict JSON; it runs only with the gate open and degrades silently. Every alert
/// carries a citation of its entry (date, journal, description, amount, accounts). Justified
/// alerts are dismissed by entry and rule.
/// </summary>
public class LedgerReviewService : ILedgerReviewService
{
    /// <summary>
    /// Model name sent with each semantic request.
    /// </summary>
    private const string ReviewModel = "claude-haiku-4-5";
    /// <summary>
    /// Caps how many entries reach the assistant; the entries with the largest debit totals are
    /// chosen first.
    /// </summary>
    private const int SemanticBatchSize = 80;

    private readonly AiClient _ai;
    private readonly AiGate _gate;
    private readonly IJournalAppService _journal;
    private readonly ILedgerReviewStore _store;

    public LedgerReviewService(AiClient ai, AiGate gate, IJournalAppService journal, ILedgerReviewStore store)
    {
        _ai = ai;
        _gate = gate;
        _journal = journal;
        _store = store;
    }

    public async Task<List<ReviewAlertDto>> ReviewAsync(DateTime from, DateTime to, CancellationToken cancellationToken = default)
    {
        // Date order matters because ProbableDuplicates compares each entry only with the entries
        // before it, so the later entry of a pair is the one flagged.
        var entries = (await _journal.GetEntriesAsync(from, to))
            .Where(entry => !entry.IsReversed)
            .OrderBy(entry => entry.Date)
            .ToList();
        // Lookups below use GetValueOrDefault, so a line whose account is missing from this map
        // gives a null code and the rule checks skip it.
        var accounts = (await _store.GetAccountsAsync()).ToDictionary(account => account.Id);
        var policy = await GetPolicyAsync();

        var alerts = new List<ReviewAlertDto>();
        alerts.AddRange(Unbalanced(entries, accounts));
        alerts.AddRange(ClassMismatches(entries, accounts));
        alerts.AddRange(VatOutOfRates(entries, accounts));
        // The window and factor come from the stored policy that SavePolicyAsync writes, so
        // changing them affects the next run.
        alerts.AddRange(ProbableDuplicates(entries, accounts, policy.DuplicateWindowDays));
        alerts.AddRange(AtypicalAmounts(entries, accounts, policy.AtypicalFactor));

        // When the gate is closed, the review returns only the five deterministic rules.
        if (_gate.IsAvailable)
        {
            alerts.AddRange(await SemanticPassAsync(entries, accounts, cancellationToken));
        }

        // A dismissal covers one rule for one entry; other rules raised on the same entry still
        // appear.
        var dismissed = (await _store.GetDismissalsAsync()).ToHashSet();
        // Severity sorts by the enum's underlying order; within one severity, alerts with larger
        // debit totals come first.
        return alerts
            .Where(alert => !dismissed.Contains((alert.EntryId, alert.RuleKey)))
            .OrderBy(alert => alert.Severity)
            .ThenByDescending(alert => alert.Amount)
            .ToList();
    }

    /// <summary>
    /// The dismissal takes effect on the next ReviewAsync call, which filters on the exact entry id
    /// and rule key.
    /// </summary>
    public Task JustifyAsync(Guid entryId, string ruleKey, string comment)
        => _store.AddDismissalAsync(entryId, ruleKey, comment);

    public Task<ReviewPolicy> GetPolicyAsync() => _store.GetPolicyAsync();

    public Task SavePolicyAsync(int duplicateWindowDays, int atypicalFactor)
        => _store.SavePolicyAsync(duplicateWindowDays, atypicalFactor);

    private static IEnumerable<ReviewAlertDto> Unbalanced(List<JournalEntry> entries, Dictionary<Guid, Account> accounts)
    {
        foreach (var entry in entries)
        {
            // Debits 100 and credits 95 give an imbalance of 5; Math.Abs makes the message show 5
            // whichever side is larger.
            var imbalance = entry.Lines.Sum(line => line.Debit) - entry.Lines.Sum(line => line.Credit);
            if (imbalance != 0)
            {
                yield return Alert(entry, accounts, ReviewSeverity.Critical, "Unbalanced",
                    $"Écriture déséquilibrée : {Money(Math.Abs(imbalance))} d'écart débit/crédit.");
            }
        }
    }

    private static IEnumerable<ReviewAlertDto> ClassMismatches(List<JournalEntry> entries, Dictionary<Guid, Account> accounts)
    {
        foreach (var entry in entries)
        {
            // Entries from any other journal code skip this rule entirely.
            bool cashJournal = entry.JournalCode is JournalCode.Bank or JournalCode.Cash or JournalCode.Sales or JournalCode.Purchases;
            if (!cashJournal)
            {
                continue;
            }

            foreach (var line in entry.Lines)
            {
                var code = accounts.GetValueOrDefault(line.AccountId)?.Code;
                if (code != null && code.StartsWith('1'))
                {
                    yield return Alert(entry, accounts, ReviewSeverity.Critical, "ClassMismatch",
                        $"Un flux du journal {entry.JournalCode} touche le compte {code} " +
                        "(classe 1, capitaux) : un encaissement ou une charge n'a rien à y faire.");
                    // Stops after the first class-1 line, so an entry gets at most one such alert
                    // even if several of its lines hit class 1.
                    break;
                }
            }
        }
    }

    private static IEnumerable<ReviewAlertDto> VatOutOfRates(List<JournalEntry> entries, Dictionary<Guid, Account> accounts)
    {
        foreach (var entry in entries)
        {
            // A VAT line's debit and credit are added together, so the side does not matter; the
            // same applies to the base below.
            var vat = entry.Lines
                .Where(line => accounts.GetValueOrDefault(line.AccountId)?.Code?.StartsWith("445") == true)
                .Sum(line => line.Debit + line.Credit);
            // Entries without VAT lines, or without class 6 or 7 lines, are skipped, which also
            // avoids dividing by zero.
            if (vat == 0)
            {
                continue;
            }

            var net = entry.Lines
                .Where(line =>
                {
                    var code = accounts.GetValueOrDefault(line.AccountId)?.Code;
                    return code != null && (code.StartsWith('6') || code.StartsWith('7'));
                })
                .Sum(line => line.Debit + line.Credit);
            if (net == 0)
            {
                continue;
            }

            var rate = vat / net;
            // The tolerance includes its edge: with a base of 1000, VAT of 190 gives 0.19 and
            // passes, 200 gives 0.20, exactly 0.01 away, and also passes, while 150 gives 0.15 and
            // is flagged.
            if (Math.Abs(rate - 0.19m) > 0.01m && Math.Abs(rate - 0.09m) > 0.01m)
            {
                yield return Alert(entry, accounts, ReviewSeverity.Check, "VatRate",
                    $"La TVA ({Money(vat)}) ne correspond ni à 19 % ni à 9 % de la base " +
                    $"({Money(net)}) : taux effectif {rate:P1}.");
            }
        }
    }

    private static IEnumerable<ReviewAlertDto> ProbableDuplicates(
        List<JournalEntry> entries, Dictionary<Guid, Account> accounts, int windowDays)
    {
        var seen = new List<(JournalEntry Entry, decimal Amount)>();
        foreach (var entry in entries)
        {
            // The debit total stands for the entry's amount; entries with no debits are never
            // compared or recorded.
            var amount = entry.Lines.Sum(line => line.Debit);
            if (amount == 0)
            {
                continue;
            }

            // The window includes its edge, and descriptions must match exactly, case included.
            // When nothing matches, FirstOrDefault returns the default tuple, so its Entry is
            // null.
            var twin = seen.FirstOrDefault(candidate =>
                candidate.Amount == amount
                && candidate.Entry.JournalCode == entry.JournalCode
                && Math.Abs((candidate.Entry.Date - entry.Date).TotalDays) <= windowDays
                && candidate.Entry.Description == entry.Description);
            if (twin.Entry != null)
            {
                yield return Alert(entry, accounts, ReviewSeverity.Check, "Duplicate",
                    $"Doublon probable : même journal, même libellé, même montant " +
                    $"({Money(amount)}) que l'écriture du {FrenchTypography.ShortDate(twin.Entry.Date)}.");
            }

            // Flagged entries are recorded too, so a third copy is also flagged; the message cites
            // the earliest matching entry.
            seen.Add((entry, amount));
        }
    }

    private static IEnumerable<ReviewAlertDto> AtypicalAmounts(
        List<JournalEntry> entries, Dictionary<Guid, Account> accounts, int factor)
    {
        // Each journal's history is its positive debit totals in ascending order, including the
        // entry being tested.
        var byJournal = entries
            .GroupBy(entry => entry.JournalCode)
            .ToDictionary(
                group => group.Key,
                group => group.Select(entry => entry.Lines.Sum(line => line.Debit))
                    .Where(amount => amount > 0).OrderBy(amount => amount).ToList());
        foreach (var entry in entries)
        {
            var history = byJournal[entry.JournalCode];
            // Journals with fewer than five positive amounts are too small to judge and are
            // skipped.
            if (history.Count < 5)
            {
                continue;
            }

            // For an even count this takes the upper middle value: with six amounts, index 3.
            var median = history[history.Count / 2];
            var amount = entry.Lines.Sum(line => line.Debit);
            // The check flags amounts that equal the threshold. With amounts 10, 20, 30, 40 and
            // 50, the median is 30, so a factor of 3 flags 90 and above. A factor of zero or below
            // flags every entry in a journal with enough history.
            if (median == 0 || amount < median * factor)
            {
                continue;
            }

            yield return Alert(entry, accounts, ReviewSeverity.Minor, "Atypical",
                $"Montant atypique : {Money(amount)}, soit plus de {factor}× la médiane " +
                $"du journal {entry.JournalCode} ({Money(median)}).");
        }
    }

    private async Task<List<ReviewAlertDto>> SemanticPassAsync(
        List<JournalEntry> entries, Dictionary<Guid, Account> accounts, CancellationToken cancellationToken)
    {
        // A candidate's position in this list is the index written in the prompt, and
        // ParseSemantic uses it to map the answer back to the entry.
        var candidates = entries
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Description))
            .OrderByDescending(entry => entry.Lines.Sum(line => line.Debit))
            .Take(SemanticBatchSize)
            .ToList();
        if (candidates.Count == 0)
        {
            return new List<ReviewAlertDto>();
        }

        // Each line shows the entry's accounts with code, name, and D for a positive debit or
        // otherwise C. The 0.## format drops trailing zeros, and an account missing from the map
        // leaves its code and name empty.
        var lines = string.Join('\n', candidates.Select((entry, index) =>
            $"{index} : {FrenchTypography.ShortDate(entry.Date)} — {entry.JournalCode} — " +
            $"« {entry.Description} » — " + string.Join(", ", entry.Lines.Select(line =>
                accounts.GetValueOrDefault(line.AccountId)?.Code + " "
                + accounts.GetValueOrDefault(line.AccountId)?.Name + " "
                + (line.Debit > 0 ? $"D {line.Debit:0.##}" : $"C {line.Credit:0.##}")))));

        var answer = await _ai.AskAsync(new AiRequest(
            "revue du journal comptable",
            new Dictionary<string, string>
            {
                ["écritures"] = lines,
                ["consigne"] =
                    "Repère les écritures dont le LIBELLÉ contredit les comptes mouvementés " +
                    "(ex. un encaissement client crédité à un compte de capital). Rends UNIQUEMENT " +
                    "un JSON : {\"alerts\":[{\"index\":number,\"severity\":\"critical\"|\"check\"" +
                    "|\"minor\",\"reason\":string}]} — motifs courts en français, et RIEN quand " +
                    "tout est cohérent.",
            },
            Model: ReviewModel), cancellationToken);
        // An unsuccessful answer adds no alerts, so the deterministic results still come back.
        return answer.Succeeded ? ParseSemantic(answer.Text, candidates, accounts) : new List<ReviewAlertDto>();
    }

    private static List<ReviewAlertDto> ParseSemantic(
        string text, List<JournalEntry> candidates, Dictionary<Guid, Account> accounts)
    {
        try
        {
            var json = text.Trim();
            // Removes a Markdown fence: the opening line, such as ```json, is dropped along with
            // everything from the last ``` onward.
            if (json.StartsWith("```"))
            {
                var start = json.IndexOf('\n');
                var end = json.LastIndexOf("```", StringComparison.Ordinal);
                if (start >= 0 && end > start)
                {
                    json = json[(start + 1)..end];
                }
            }

            // Malformed JSON throws JsonException, which the catch below turns into an empty list.
            var root = JsonDocument.Parse(json.Trim()).RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("alerts", out var alertsElement)
                || alertsElement.ValueKind != JsonValueKind.Array)
            {
                // A reply whose root is not an object holding an alerts array counts as nothing
                // found.
                return new List<ReviewAlertDto>();
            }

            var alerts = new List<ReviewAlertDto>();
            // Keeps only the first alert the assistant gives for each index, so an entry gets at
            // most one semantic alert.
            var seen = new HashSet<int>();
            foreach (var element in alertsElement.EnumerateArray())
            {
                if (element.ValueKind != JsonValueKind.Object
                    || !element.TryGetProperty("index", out var indexElement)
                    || indexElement.ValueKind != JsonValueKind.Number)
                {
                    continue;
                }

                // A non-integral or out-of-range number is skipped like a missing index.
                if (!indexElement.TryGetInt32(out var index))
                {
                    continue;
                }
                // Rejects indexes outside the candidate list as well as repeated ones.
                if (index < 0 || index >= candidates.Count || !seen.Add(index))
                {
                    continue;
                }

                var reason = element.TryGetProperty("reason", out var reasonElement)
                             && reasonElement.ValueKind == JsonValueKind.String
                    ? reasonElement.GetString()
                    : null;
                // An item without a usable reason is dropped rather than shown with an empty
                // message.
                if (string.IsNullOrWhiteSpace(reason))
                {
                    continue;
                }

                // An unknown or non-string severity value falls back to Check.
                var severity = element.TryGetProperty("severity", out var severityElement)
                               && severityElement.ValueKind == JsonValueKind.String
                    ? severityElement.GetString() switch
                    {
                        "critical" => ReviewSeverity.Critical,
                        "minor" => ReviewSeverity.Minor,
                        _ => ReviewSeverity.Check,
                    }
                    : ReviewSeverity.Check;
                // All semantic alerts share one rule key, so justifying one hides later semantic
                // alerts on that entry whatever their reason.
                alerts.Add(Alert(candidates[index], accounts, severity, "Semantic", reason));
            }

            return alerts;
        }
        catch (JsonException)
        {
            // Any parse failure yields no semantic alerts instead of stopping the review.
            return new List<ReviewAlertDto>();
        }
    }

    /// <summary>
    /// Builds each alert with its debit total, used both for display and for sorting. The citation
    /// lists the entry's account codes in line order, with "?" for an account missing from the map.
    /// </summary>
    private static ReviewAlertDto Alert(
        JournalEntry entry, Dictionary<Guid, Account> accounts,
        ReviewSeverity severity, string ruleKey, string message)
    {
        var amount = entry.Lines.Sum(line => line.Debit);
        return new ReviewAlertDto
        {
            EntryId = entry.Id,
            Severity = severity,
            RuleKey = ruleKey,
            Message = message,
            Date = entry.Date,
            Amount = amount,
            EntryCitation =
                $"{FrenchTypography.ShortDate(entry.Date)} — {entry.JournalCode} — " +
                $"« {entry.Description} » — {Money(amount)} — " +
                string.Join(", ", entry.Lines.Select(line =>
                    accounts.GetValueOrDefault(line.AccountId)?.Code ?? "?")),
        };
    }

    /// <summary>
    /// Formats an amount with the current currency format and French typography, for messages and
    /// citations.
    /// </summary>
    private static string Money(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French, null);
}
