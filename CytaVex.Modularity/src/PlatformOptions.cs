namespace CytaVex.Modularity;

/// <summary>
/// Produktspezifische Konfiguration des Plattform-Discoveries (Ordner
/// docs/Rahmenarchitektur/Programmgeruest.md §4). Hält diese drei betreiberseitigen Werte als Eingaben —
/// die Discovery-Mechanik selbst bleibt für jede Anwendung identisch.
/// </summary>
public sealed class PlatformOptions
{
    /// <summary>
    /// Anzeigename des Produkts (.exe-Name, Fenstertitel, Portal-Überschrift) — ersetzt bei der zweiten
    /// Anwendung (Handel-Abo) den produktspezifischen Wert, ohne die Mechanik anzufassen.
    /// </summary>
    public required string ProductName { get; init; }

    /// <summary>
    /// Glob-Filter über die Dateinamen im Plugins-Ordner, z. B. "CytaVex.Modules.*.dll".
    /// Jede Anwendung liefert ein eigenes Muster — das Discovery bleibt unabhängig von diesem Wert.
    /// </summary>
    public required string ModuleAssemblyPattern { get; init; }

    /// <summary>Name des Plugins-Ordners neben der .exe (Default "Plugins" — entspricht der bisherigen Ablage).</summary>
    public string PluginsFolderName { get; init; } = "Plugins";
}
