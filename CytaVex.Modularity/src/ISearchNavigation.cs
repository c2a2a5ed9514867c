using System;
using System.Threading.Tasks;

namespace CytaVex.Modularity;

/// <summary>Host-Fassade für Globalsearch-Treffer (Ordner Durchuntendenken.md §10) — das Modul darf das Shell-ViewModel des Hosts nicht referenzieren; Gegenstück im Host.</summary>
public interface ISearchNavigation
{
    /// <summary>Öffentlicher Zugang zum Host (das Shell-ViewModel) — ein Treffer instanziiert damit ggf. ein Page-ViewModel.</summary>
    object Host { get; }

    /// <summary>Navigiert zur Seite des angegebenen Page-ViewModel-Typs.</summary>
    Task NavigateToPageAsync(Type pageViewModelType);
}
