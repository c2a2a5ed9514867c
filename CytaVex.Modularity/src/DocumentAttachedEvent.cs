
namespace CytaVex.Modularity;

/// <summary>
/// Published when an entity is attached as a document. <see cref="EntityType"/> names the kind
/// of the attached entity.
/// </summary>
public sealed record DocumentAttachedEvent(
    Guid EntityId,
    string EntityType,
    string DocumentName);
