/*
 * Asynchronous lookup mapping requested EntityRefs to read-only lists of EntityRefs.
 */
namespace CytaVex.Modularity;

public interface IEntityLineage
{
    Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(IReadOnlyCollection<EntityRef> records);
}
