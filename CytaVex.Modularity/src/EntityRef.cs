/*
 * Identifies an entity by type name and Guid, with value-based equality, so it can serve as a
 * dictionary key.
 */
namespace CytaVex.Modularity;

public readonly record struct EntityRef(string EntityType, Guid Id);
