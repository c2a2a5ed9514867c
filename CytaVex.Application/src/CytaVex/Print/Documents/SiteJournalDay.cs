namespace CytaVex.Print.Documents;

/// <summary>
/// Journal de chantier d'une journée : travaux réalisés, intempéries, incidents
/// et ouvriers présents — la matière du pointage quotidien. Les notes sont libres ;
/// les lignes du travail et des incidents sont restituées dans l'ordre reçu.
/// </summary>
public sealed class SiteJournalDay
{
    public string SiteName { get; init; } = string.Empty;

    public string Date { get; init; } = string.Empty;

    /// <summary>Entier déjà formaté.</summary>
    public string HeadCount { get; init; } = string.Empty;

    /// <summary>
    /// Attendance is a separate list from HeadCount; nothing here keeps the two counts in
    /// agreement.
    /// </summary>
    public IReadOnlyList<string> Attendance { get; init; } = Array.Empty<string>();

    public string? Weather { get; init; }

    public IReadOnlyList<string> Works { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Incidents { get; init; } = Array.Empty<string>();

    public string? Notes { get; init; }

    /// <summary>Indique si le journal est clôturé.</summary>
    public bool IsClosed { get; init; }

    public string? ClosedOn { get; init; }

    public string? ClosedBy { get; init; }
}
