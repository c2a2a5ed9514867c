namespace CytaVex.Modularity;

/// <summary>
/// Ausgabekanal einer KI-Aktion — entscheidet, WOHIN das Token gestreamt wird (Token-Streaming in den destinierten Kanal).
/// </summary>
public enum AiActionChannel
{
    /// <summary>Ein Text-Block (Begleitschreiben, Antwort, Zusammenfassung) — Ziel: AiActionBar im Dokument-Oberbereich.</summary>
    Text,
    /// <summary>E-Mail-Body — Ziel: EmailWindow-Text-Slot.</summary>
    Email,
    /// <summary>SMS-Body — Ziel: SmsWindow-Text-Slot.</summary>
    Sms,
    /// <summary>Mahn-/Anschreiben-Brief — Ziel: Mahnliste (Vorgang anlegen, AiActionBar, Anschreiben-Dialog).</summary>
    Letter,
}
