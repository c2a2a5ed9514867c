using System.Collections.Generic;

namespace CytaVex.Modularity;

/// <summary>
/// Ein Farbschema eines Moduls — Bestimmung in Gemeinsam.md
/// "Theming, i18n und Shell-Bedienung". Die Shell setzt es zur Laufzeit;
/// ein explizit gesetzter Wert gewinnt, sonst der Betriebssystem-Default.
/// </summary>
public sealed class ThemeContribution
{
    /// <summary>Eindeutiger Name (z. B. "Light"/"Dark") — die Shell meldet ihn als verfügbares Schema.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// Dunkel-Familie — darf von den Farben abweichen (ein Schema kann die Dunkel-Familie des jeweils
    /// anderen Standards nutzen); entscheidet zusätzlich die native Titelleisten-Tönung der Shell.
    /// </summary>
    public bool IsDark { get; init; }

    /// <summary>
    /// Farb-Slots des Themes. Schlüsselnamen sind genau die Slot-Namen — die Shell übernimmt sie
    /// über den DynamicResource-Durchschleif nach <c>Application.Resources</c>.
    /// </summary>
    public required IReadOnlyDictionary<string, string> Colors { get; init; }
}
