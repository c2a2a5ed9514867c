using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Modularity;

/// <summary>Modul-Fassade für die Globalsuche im Popover (Ordner docs/Rahmenarchitektur/Durchuntendenken.md §10).</summary>
public interface ISearchProvider
{
    /// <summary>Statische Einträge (z. B. Navigation), unabhängig vom Suchbegriff.</summary>
    IEnumerable<SearchEntry> GetStaticEntries();

    /// <summary>DB-Suche beim Tippen (Präfix-FTS-Text gegen Mandanten/Liegenschaften/Angebote); Navigation über <see cref="ISearchNavigation"/></summary>
    Task<IReadOnlyList<SearchEntry>> SearchAsync(string term);
}
