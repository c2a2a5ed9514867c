namespace CytaVex.Modularity;

/// <summary>
/// Opt-in-Persistenz eines Plugins — je Plugin-Assembly eine Implementierung, die der Host beim Start
/// reflektiv sucht und rufen lässt (läuft spiegelbildlich zu <c>IConfigurableModuleBackend</c>: kein fest
/// verdrahteter Host-Code je Plugin, Ordner docs/Rahmenarchitektur/Prinzipien.md §10).
/// </summary>
public interface IPluginPersistence
{
    /// <summary>Anzeigename für den Startup-Abbruch-Block; niemals null (<c>?? HintName</c>-Fallback wie beim Konfig-Stand).</summary>
    string Name { get; }

    /// <summary>
    /// Schema-Sicherstellen für dieses Plugin gegen <paramref name="connectionString"/> — der Host ruft die
    /// alten <c>*Database.EnsureCreatedAsync</c>-Statics nicht mehr direkt, der Beipack bleibt in den Plugins
    /// (Ordner docs/Rahmenarchitektur/Informationsdatenbestände.md §11).
    /// </summary>
    System.Threading.Tasks.Task MigrateAsync(string connectionString, System.Threading.CancellationToken cancellationToken = default);
}
