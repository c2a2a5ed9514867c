using CytaVex.Accounting;
using CytaVex.Modularity;

namespace CytaVex.Modules.Accounting;

/// <summary>
/// The general ledger's quick actions — the cards behind a journal
/// entry, the screen the bookkeeper is on.
/// </summary>
public static class AccountingAiActions
{
    /// <summary>
    /// Services arrive as factories and are handed on unresolved; the ledger has a single quick
    /// action, explaining a journal entry.
    /// </summary>
    public static IEnumerable<IAiQuickAction> Build(
        Func<IJournalAppService> journal, Func<IAccountAppService> accounts)
        => [new ExplainEntryAction(journal, accounts)];
}
