namespace CytaVex.Modularity;

/// <summary>
/// Marker: eine Seite in der Shell, die einen konkreten Datensatz zeigt. Der AV liest daraus den Kontext
/// des Sichtbar-Wechsels (welcher Datensatz, welcher Anzeigename); der Undo-Zeitstrahl-Pfad-Baustein liest
/// denselben Vertrag für seinen Pfad-Anker — damit wandert der Anzeigename mit, wenn er sich ändert.
/// </summary>
public interface IEntityPage
{
    /// <summary>
    /// The record identity that observers read as context and as the undo path anchor.
    /// </summary>
    EntityRef EntityRef { get; }
    /// <summary>
    /// Readers take the current value, so a rename carries through.
    /// </summary>
    string EntityDisplayName { get; }
}
