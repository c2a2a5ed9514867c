namespace CytaVex.Print.Documents;

/// <summary>
/// Procès-verbal de chantier : en-tête, présents et décisions. Les points sont en
/// champ <b>libre</b> : l'impression les restitue tels qu'écrits.
/// </summary>
public sealed class SitePv
{
    /// <summary>
    /// Number is optional, while Subject is required to build a record.
    /// </summary>
    public string? Number { get; init; }

    public string Date { get; init; } = string.Empty;

    public required string Subject { get; init; }

    public string? Attendees { get; init; }

    /// <summary>
    /// Defaults to empty, so a record with no points still renders.
    /// </summary>
    public IReadOnlyList<MeetingPoint> Points { get; init; } = Array.Empty<MeetingPoint>();
}
