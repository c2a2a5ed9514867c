using CytaVex.Enums;
using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>
/// Qui suit une fiche : son propriétaire et ses collaborateurs.
/// </summary>
public interface IEntityAssignmentService
{
    /// <summary>
    /// Everyone assigned to the record: its owner and its collaborators.
    /// </summary>
    Task<List<EntityAssignmentDto>> GetForAsync(EntityRef subject);

    /// <summary>
    /// Le propriétaire de chaque fiche d'une liste, lu en une seule requête.
    /// </summary>
    Task<Dictionary<Guid, long>> GetOwnersAsync(string subjectType, IReadOnlyCollection<Guid> subjectIds);

    /// <summary>
    /// The owner of a single record.
    /// </summary>
    Task<EntityOwnership> GetOwnershipAsync(EntityRef subject);

    /// <summary>
    /// The user id is nullable.
    /// </summary>
    Task SetOwnerAsync(EntityRef subject, long? userId);

    /// <summary>
    /// Sets one owner for many records of the same type at once, and returns a list of ids.
    /// </summary>
    Task<List<Guid>> SetOwnerManyAsync(string subjectType, IReadOnlyCollection<Guid> subjectIds, long? userId);

    Task AddCollaboratorAsync(EntityRef subject, long userId);

    /// <summary>
    /// Removes the user from the record.
    /// </summary>
    Task RemoveAsync(EntityRef subject, long userId);

    /// <summary>
    /// Returns a count after releasing every assignment held by the user.
    /// </summary>
    Task<int> ReleaseEverythingForAsync(long userId);
}
