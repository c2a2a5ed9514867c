using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Modularity;

/// <summary>
/// Modul-Seite des <see cref="IEntityUi"/>-Vertrags: meldet die Entitätstypen, die das Modul öffnen kann,
/// und liefert deren Detail-Ansicht.
/// </summary>
public interface IEntityUiProvider
{
    /// <summary>Entitätstypen, die dieser Provider öffnen kann.</summary>
    IReadOnlyCollection<string> EntityTypes { get; }

    /// <summary>Öffnet die Detail-Ansicht des Datensatzes; null =&gt; nicht öffenbar.</summary>
    Task<object?> OpenDetailAsync(EntityRef entity, object? context = null);

    /// <summary>
    /// Expected to answer for every type listed in EntityTypes, because IEntityUi accepts any
    /// reported type here.
    /// </summary>
    string JournalEntityNameOf(string entityType);
}
