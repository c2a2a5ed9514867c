namespace CytaVex.Modularity;

/// <summary>Eine Glocken-Listen-Zeile: der Hinweis PLUS UI-Zustand (gelesen, bei welchem Schlüssel) — der Key überlebt den Neubau der Liste bei jedem Aktualisieren.</summary>
public sealed class ShellNotificationRow
{
    /// <summary>Providerübergreifend eindeutiger Merkschlüssel — Entity-Hinweise über EntityRef, Rest-Hinweise über den Titel.</summary>
    public static string KeyOf(string providerName, ShellNotification notification) =>
        notification.Entity is { } entity
            ? $"{providerName}|{entity.EntityType}:{entity.Id:N}"
            : $"{providerName}|{notification.Title}";

    /// <summary>Der Hinweis dieser Zeile.</summary>
    public required ShellNotification Notification { get; init; }

    /// <summary>Merkschlüssel (<see cref="KeyOf"/>).</summary>
    public required string Key { get; init; }

    /// <summary>Schon gelesen/angeklickt — abgedimmt; der Hinweis bleibt.</summary>
    public bool IsRead { get; set; }

    /// <summary>Titel des Hinweises.</summary>
    public string Title => Notification.Title;

    /// <summary>Detailzeile (Vorgangsnummer, Schuldner, Restsaldo — provider-gefüllt).</summary>
    public string? Detail => Notification.Detail;

    /// <summary>Status-Pastille (Offen/Teilbezahlt/Bezahlt/Storniert/Review).</summary>
    public string? Status => Notification.Status;

    /// <summary>True, wenn die Zeile ein Sprungziel hat (Entity oder Seite) — sonst reiner Hinweis.</summary>
    public bool IsOpenable => Notification.IsOpenable;

    /// <summary>Zum Zeitpunkt der Liste bereits formatierter relativer Zeitpunkt (Host formatiert bei Create, stabile Zeichenkette pro Liste).</summary>
    public string WhenText { get; set; } = string.Empty;

    /// <summary>True, solange ungelesen — Host wechselt das Icon, ohne den Hinweis zu entfernen.</summary>
    public bool IsUnread => !IsRead;

    /// <summary>Opazität der Zeile als reines Host-Konsumfeld (1.0 ungelesen, 0.55 gelesen) — die Liste konsumiert sie ohne Konverter.</summary>
    public double RowOpacity => IsRead ? 0.55 : 1.0;
}
