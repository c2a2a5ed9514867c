using System.Collections.Generic;

namespace CytaVex.Modules.Settings.ViewModels;

/// <summary>
/// Un groupe du menu des paramètres — ses sections, déjà filtrées selon les
/// droits de l'utilisateur.
/// </summary>
public sealed class SettingsGroup
{
    /// <summary>Construit le groupe.</summary>
    public SettingsGroup(string name, IReadOnlyList<SettingsSection> sections)
    {
        // The list is stored as passed, with no copy or filtering; the caller supplies sections
        // already restricted to the user's rights.
        Name = name;
        Sections = sections;
    }

    /// <summary>Nom du groupe.</summary>
    public string Name { get; }

    /// <summary>Sections du groupe.</summary>
    public IReadOnlyList<SettingsSection> Sections { get; }
}
