using System.Threading.Tasks;

namespace CytaVex.Modularity;

/// <summary>
/// Host-Grenzvertrag: je Modul ein <see cref="IEntityUiProvider"/> — der Host (ShellViewModel) besitzt Navigation
/// und View-Auflösung; der Provider liefert seine Fertig-View. OpenDetailAsync/JournalEntityNameOf
/// akzeptieren jeden Entitätstyp, den ein Provider meldet.
/// </summary>
public interface IEntityUi
{
    /// <summary>
    /// Entity types are the strings that providers report in their EntityTypes.
    /// </summary>
    bool CanOpen(string entityType);

    /// <summary>Öffnet den Detail-Tab/Page-Knoten des Datensatzes; null =&gt; der Host meldet "nicht offen tragbar".</summary>
    Task<object?> OpenDetailAsync(EntityRef entity, object? context = null);

    /// <summary>
    /// The name under which the entity type appears in the journal, for any type a provider
    /// reports.
    /// </summary>
    string JournalEntityNameOf(string entityType);
}
