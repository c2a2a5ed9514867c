using System;

namespace CytaVex.Modularity;

/// <summary>
/// Ein App-Benachrichtigungseintrag (Glocke) — rein informativ: anzeigen, bei weggeklappter Seitenleiste "neue Meldung"
/// markieren, Klick öffnet die zugehörige Seite. KEIN E-Mail-Versand: Empfangsbestätigung/Fehlbetrag-Erinnerung sind App-Einträge,
/// die Nutzer öffnet.
/// </summary>
public sealed record ShellNotification(
    /// <summary>Kurzer Titel (z. B. Vorgangsbetreff/Hinweistext).</summary>
    string Title,
    /// <summary>Optionale Detailzeile (z. B. Vorgangsnummer, Frist).</summary>
    string? Detail = null,
    /// <summary>Optionale Status-Pastille (z. B. Due/Paid/Void) — Snapshot zum Norm-Zeitpunkt, spiegelt den Vorgangswert.</summary>
    string? Status = null,
    /// <summary>
    /// Zu öffnende CHILD-Seite (z. B. RegelvollzugViewModel) — der Host setzt sie als
    /// Activity-Quelle, damit die vorgangstragende Seite ihren Kontext findet. Null für
    /// reine Hinweis-Benachrichtigungen ohne Seite.
    /// </summary>
    Type? PageViewModelType = null,
    /// <summary>Zu öffnender Entity-Kontext (Fallback/Jump) — fehlt die Seite, öffnet der Host per DrillThrough.</summary>
    EntityRef? Entity = null,
    /// <summary>
    /// Ereigniszeit der Meldung (UTC) — der Host rendert die relative Zeit in der Glocken-Liste; null → Host zeigt den
    /// Anlegezeitpunkt der App-Sitzung (als lokale Anzeige konvertiert), nie ein amtliches Datum.
    /// </summary>
    DateTime? At = null)
{
    /// <summary>True, wenn die Meldung ein Sprungziel hat (Seite ODER Entity) — sonst ist sie rein informativ, ohne Klick-Ziel.</summary>
    public bool IsOpenable => Entity is not null || PageViewModelType is not null;
}
