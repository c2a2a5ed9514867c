using CytaVex.Modularity;

namespace CytaVex.Collaboration;

/// <summary>
/// The user responsible for an entity, and the entity the value was inherited from when it is not
/// set on the entity itself.
/// </summary>
public sealed record EntityOwnership(
    long? UserId,
    string UserName,
    EntityRef? InheritedFrom)
{
    /// <summary>Nobody responsible.</summary>
    public static readonly EntityOwnership Nobody = new(null, string.Empty, null);

    /// <summary>True when the value was inherited.</summary>
    public bool IsInherited => InheritedFrom != null;
}
