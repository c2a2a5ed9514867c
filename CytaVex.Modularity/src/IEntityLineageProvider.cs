/*
 * Same lookup shape as IEntityLineage, plus a read-only collection of entity type names.
 */
namespace CytaVex.Modularity;

public interface IEntityLineageProvider
{
    IReadOnlyCollection<string> EntityTypes { get; }

    Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(
        IReadOnlyCollection<EntityRef> records);
}
