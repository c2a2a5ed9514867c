using System;

namespace CytaVex.Modularity;

/// <summary>
/// Beschreibt, welche konkrete View zu welchem ViewModel-Typ gehört. Module liefern die ViewModels selbst,
/// übergeben der Shell aber Registrierungen, wenn Views nicht durch Namenskonvention
/// auffindbar sind (z. B. Views in einer eigenen Bibliothek) oder selbst von der UI-Technologie abhängen.
/// </summary>
public sealed class ViewRegistration
{
    /// <summary>Erstellt eine typsichere Registrierung.</summary>
    public static ViewRegistration Create<TViewModel, TView>() where TView : new() => new()
    {
        ViewModelType = typeof(TViewModel),
        ViewFactory = static () => new TView(),
    };

    /// <summary>
    /// This is the key in ViewRegistry, so registering the same type again replaces the earlier
    /// factory.
    /// </summary>
    public required Type ViewModelType { get; init; }
    /// <summary>
    /// The factory from Create builds a new TView on every call.
    /// </summary>
    public required Func<object> ViewFactory { get; init; }
}
