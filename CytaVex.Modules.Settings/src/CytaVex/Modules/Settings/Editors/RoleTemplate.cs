using System.Collections.Generic;

namespace CytaVex.Modules.Settings.Editors;

/// <summary>A named default set of permissions the role designer offers (see <see cref="RoleTemplates"/>).</summary>
public sealed record RoleTemplate(string Name, IReadOnlyList<string> Permissions)
{
    /// <summary>The name shown in the designer's template picker.</summary>
    public string DisplayName => Name;
}
