/*
 * Answers a global search term with matching accounts from the chart and matching journal entries.
 * Both lists are fetched whole and filtered in memory, case-insensitively.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Modularity;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting;

public class AccountingSearchProvider : ISearchProvider
{
    private readonly IAccountAppService _accountAppService;
    private readonly IJournalAppService _journalAppService;

    public AccountingSearchProvider(IAccountAppService accountAppService, IJournalAppService journalAppService)
    {
        _accountAppService = accountAppService;
        _journalAppService = journalAppService;
    }

    /// <summary>
    /// Contributes no fixed entries; every result comes from SearchAsync.
    /// </summary>
    public IEnumerable<SearchEntry> GetStaticEntries() => [];

    /// <summary>
    /// At most twelve results: up to six accounts, then up to six entries, in that order.
    /// </summary>
    public async Task<IReadOnlyList<SearchEntry>> SearchAsync(string term)
    {
        var results = new List<SearchEntry>();

        var accounts = await _accountAppService.GetChartAsync();
        // A null Code or Name counts as empty, so it cannot match a non-empty term.
        results.AddRange(accounts
            .Where(a => (a.Code ?? "").Contains(term, System.StringComparison.OrdinalIgnoreCase)
                     || (a.Name ?? "").Contains(term, System.StringComparison.OrdinalIgnoreCase))
            .Take(6)
            .Select(account => new SearchEntry
            {
                Text = account.Code + " " + account.Name,
                Prefix = "Compte",
                Category = "Accounting",
                NavigateAsync = navigation => navigation.NavigateToPageAsync(typeof(ChartOfAccountsViewModel))
            }));

        var entries = await _journalAppService.GetEntriesAsync();
        // Entries without a reference are shown by date and description, for example "03/02/2024
        // Loyer", instead of "reference — description".
        results.AddRange(entries
            .Where(e => (e.Reference ?? "").Contains(term, System.StringComparison.OrdinalIgnoreCase)
                     || (e.Description ?? "").Contains(term, System.StringComparison.OrdinalIgnoreCase))
            .Take(6)
            .Select(entry => new SearchEntry
            {
                Text = string.IsNullOrWhiteSpace(entry.Reference)
                    ? $"{entry.Date:dd/MM/yyyy} {entry.Description}"
                    : entry.Reference + " — " + entry.Description,
                Prefix = "Écriture",
                Category = "Accounting",
                NavigateAsync = navigation => navigation.NavigateToPageAsync(typeof(JournalViewModel))
            }));

        return results;
    }
}
