using System;

namespace CytaVex.Modularity;

/// <summary>
/// Wird veröffentlicht, wenn der Assistent eine bestätigte (Schreib-)Aktion ausgeführt hat — Marker für diff-fähige
/// Beobachter (Info-Leiste). Reiner Beobachter: kein Außeneffekt.
/// </summary>
public sealed record AssistantActionConfirmedEvent(
    /// <summary>Kurzbeschreibung der Aktion, z. B. "Kontakt anlegen" (Tool-Erklärung des Assistenten).</summary>
    string Summary,
    /// <summary>Ergebnistext des Tools (z. B. "Mandant >Mustermann< angelegt (Id …).").</summary>
    string Result,
    /// <summary>Betroffene Mandanten-Id, falls als Tool-Argument bekannt — sonst null (Info-Leiste/Assistent fallen auf Fokus zurück).</summary>
    Guid? ClientId);
