using System;
using System.Threading.Tasks;

namespace CytaVex.Modularity;

/// <summary>Ein Treffer im Globalsuche-Popover (Ordner docs/Rahmenarchitektur/Durchuntendenken.md §10).</summary>
public sealed class SearchEntry
{
    /// <summary>Anzeigezeile, z. B. "Müller GmbH".</summary>
    public required string Text { get; init; }

    /// <summary>Gruppenüberschrift, z. B. "Navigation" / "Mandanten" / "Liegenschaften" / "Angebote".</summary>
    public required string Category { get; init; }

    /// <summary>Leere Zeichenkette = Basistreffer; ein Wert (z. B. "new", "p") verengt auf einen Typ.</summary>
    public string Prefix { get; init; } = "";

    /// <summary>
    /// Ausführung bei Auswahl; der Host instanziiert ein Page-ViewModel oder navigiert per ISearchNavigation.NavigateToPageAsync.
    /// </summary>
    public required Func<ISearchNavigation, Task> NavigateAsync { get; init; }
}
