/*
 * Builds the context for the assistant's quick action that explains a journal entry. It loads the
 * entry and the chart of accounts through the two service factories. It then flattens the entry
 * into labelled text fields, one per line, which the action's French prompt asks the assistant to
 * explain.
 */
using CytaVex.Accounting;
using CytaVex.Modularity;

namespace CytaVex.Modules.Accounting;

/// <summary>
/// Quick action on a journal entry: hands the assistant the entry's date, journal, reference and
/// lines (account, debit, credit) so it explains in plain words what was booked.
/// </summary>
public sealed class ExplainEntryAction(Func<IJournalAppService> journal, Func<IAccountAppService> accounts) : IAiQuickAction
{
    public string EntityType => "journal-entry";

    public string TitleKey => "AiActionExplainEntry";

    public string RequiredPermission => "Permissions.Accounting.Journal.View";

    public string Purpose =>
        "Explique cette écriture comptable : ce qu'elle enregistre, pourquoi ces comptes sont "
        + "débités et crédités, et si quelque chose paraît inhabituel. En français, en quelques phrases.";

    public async Task<AiActionContext> GatherAsync(Guid entityId, CancellationToken cancellationToken = default)
    {
        var entry = await journal().GetEntryAsync(entityId);
        // A missing entry returns an empty field map with the single item "écriture" instead of
        // throwing.
        if (entry is null) return new AiActionContext(new Dictionary<string, string>(), ["écriture"]);

        // The chart is keyed by account id so each line finds its account with one lookup;
        // ToDictionary throws if the chart repeats an id.
        var chart = (await accounts().GetChartAsync()).ToDictionary(account => account.Id);
        var fields = new Dictionary<string, string>
        {
            ["date"] = entry.Date.ToString("dd/MM/yyyy"),
            ["journal"] = entry.JournalCode.ToString(),
            ["libellé"] = entry.Description ?? string.Empty,
            ["référence"] = entry.Reference ?? string.Empty,
        };
        if (entry.IsReversed) fields["état"] = "contrepassée";
        // Both states write the same key, so an entry that is reversed and is itself a reversal
        // shows only this second state.
        if (entry.ReversalOfEntryId is not null) fields["état"] = "contrepassation d'une autre écriture";
        var index = 1;
        foreach (var line in entry.Lines)
        {
            // An account that is not in the chart is shown as its raw id.
            var account = chart.TryGetValue(line.AccountId, out var found) ? $"{found.Code} {found.Name}" : line.AccountId.ToString();
            // Any positive debit makes this a debit line; otherwise the credit is shown, so a line
            // with debit 0 and credit 0 reads as a zero credit. Keys run "ligne 1", "ligne 2" and
            // so on, in the entry's line order.
            fields[$"ligne {index++}"] = line.Debit > 0
                ? $"{account} — débit {AiToolFormat.Amount(line.Debit)}"
                : $"{account} — crédit {AiToolFormat.Amount(line.Credit)}";
        }
        return new AiActionContext(fields, Array.Empty<string>());
    }
}
