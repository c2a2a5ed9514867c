using CytaVex.Enums;

namespace CytaVex.Files;

/// <summary>
/// Le nom du propriétaire des fichiers, lu par lot : un appel par module plutôt qu'une requête
/// par fichier.
/// </summary>
public interface IFileOwnerNameResolver
{
    /// <summary>
    /// Owner names for a single module, keyed by owner id.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, string>> GetOwnerNamesAsync(Module module, IReadOnlyCollection<Guid> ownerIds);

    /// <summary>
    /// Several modules in one call. The result is keyed by module together with owner id.
    /// </summary>
    Task<IReadOnlyDictionary<(Module, Guid), string>> GetOwnerNamesAsync(
        IReadOnlyDictionary<Module, IReadOnlyCollection<Guid>> ownersByModule);
}
