namespace CytaVex.Modularity;

/// <summary>
/// Mahnstufe eines regeltreuen Vollzugsvorschlags je Posten — gestaffelt nach Überfälligkeit.
/// Tonalität des Formulierungsvorschlags richtet sich nach der Stufe (behutsam → bestimmt →
/// letzte Erinnerung vor Verzug).
/// </summary>
public enum DunningLevel
{
    /// <summary>Erste Mahnung — behutsamer Ton (freundliche Erinnerung).</summary>
    Courteous,
    /// <summary>Zweite Stufe — bestimmter Ton (wiederholte Aufforderung).</summary>
    Firm,
    /// <summary>Letzte Stufe vor Verzug — Androhung ggf. weiterer Schritte.</summary>
    FormalNotice,
}
