namespace CytaVex.Modularity;

/// <summary>
/// Données contextuelles collectées avant de demander au modèle d'une action.
/// </summary>
public sealed record AiActionContext(
    IReadOnlyDictionary<string, string> Fields,
    IReadOnlyList<string> Missing)
{
    /// <summary>
    /// No fields and nothing missing; one instance shared by every caller.
    /// </summary>
    public static readonly AiActionContext Empty =
        new(new Dictionary<string, string>(), Array.Empty<string>());
}
