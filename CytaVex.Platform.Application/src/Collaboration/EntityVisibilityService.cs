using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>
/// Rien n'est caché : toute fiche est visible, et aucune n'est réservée à d'autres.
/// </summary>
public class EntityVisibilityService : IEntityVisibility
{
    /// <summary>
    /// Always true, for every record and every user.
    /// </summary>
    public Task<bool> CanSeeAsync(EntityRef subject, long userId) => Task.FromResult(true);

    /// <summary>
    /// Always empty, so no record is ever hidden from anyone.
    /// </summary>
    public Task<IReadOnlyList<EntityRef>> RestrictedToOthersAsync(long userId) =>
        Task.FromResult<IReadOnlyList<EntityRef>>(Array.Empty<EntityRef>());
}
