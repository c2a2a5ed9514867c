using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>
/// Answers which subjects a given user may see, per user rather than per company.
/// </summary>
public interface IEntityVisibility
{
    /// <summary>
    /// Is this subject visible to the user?
    /// </summary>
    Task<bool> CanSeeAsync(EntityRef subject, long userId);

    /// <summary>
    /// The subjects restricted to the people they were assigned to, other than this user.
    /// </summary>
    Task<IReadOnlyList<EntityRef>> RestrictedToOthersAsync(long userId);
}
