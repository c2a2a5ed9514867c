namespace CytaVex.Modularity;

/// <summary>
/// Ein einzelner Berechtigungs-Eintrag aus <see cref="IFeatureModule.GetPermissionContributions"/> (Ordner
/// docs/Rahmenarchitektur/Prinzipien.md §2). Der Host baut daraus zur Laufzeit eine flache
/// <see cref="PermissionDefinition"/>-Liste im <see cref="CytaVex.Security.IPermissionDefinitionContext"/>.
/// </summary>
/// <param name="Name">Eindeutiger, stabiler Berechtigungsname (z. B. "IM.Property.Write") — sie taucht im Konzern-Token auf.</param>
/// <param name="DisplayName">Anzeigename; fehlt <see cref="DisplayName"/>, fällt der Host auf <see cref="Name"/> zurück.</param>
/// <param name="ParentName">Übergeordnete Berechtigung (z. B. "IM" für das Modul selbst); null = Wurzel.</param>
public sealed class PermissionContribution
{
    /// <summary>
    /// Required. Per the class docs, it must be unique and stable, because the host builds its flat
    /// permission list from these names.
    /// </summary>
    public required string Name { get; init; }
    public string? DisplayName { get; init; }
    /// <summary>
    /// Null marks a root entry. Otherwise it names a parent permission.
    /// </summary>
    public string? ParentName { get; init; }
}
