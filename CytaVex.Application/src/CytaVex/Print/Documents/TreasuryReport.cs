namespace CytaVex.Print.Documents;

/// <summary>
/// Le document de trésorerie — ce qu'imprime l'écran de
/// trésorerie : les chiffres du mois, l'analyse et les hypothèses
/// retenues au moment de l'impression.
/// </summary>

public sealed class TreasuryReport
{
    public string MonthName { get; init; } = string.Empty;
    /// <summary>
    /// Already formatted text, like every field here, so printing does no date work.
    /// </summary>
    public string GeneratedOn { get; init; } = string.Empty;

    /// <summary>Les chiffres du mois.</summary>
    public IReadOnlyList<TreasuryFact> Facts { get; init; } = Array.Empty<TreasuryFact>();

    /// <summary>
    /// L'analyse retenue au moment de l'impression, absente quand il n'y
    /// en a pas.
    /// </summary>
    public string? Narrative { get; init; }

    /// <summary>
    /// Les hypothèses retenues — écritures, entrée au budget,
    /// indexation.
    /// </summary>
    public string? Assumptions { get; init; }
}
