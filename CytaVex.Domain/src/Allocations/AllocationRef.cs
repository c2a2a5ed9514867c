namespace CytaVex.Allocations;

/// <summary>
/// Référence complète à une ventilation possible.
///
/// Porté par la livraison pour dire à quoi elle sert. Le type est un
/// slug ouvert et l'identifiant est porté tel quel : rien ne doit
/// vérifier ni enlever la réalité derrière la référence, et rien ne
/// doit avoir à la retoucher pour parler d'une autre ventilation.
///
/// L'égalité est structurelle : deux références identiques reconnaissent
/// la même ventilation.
/// </summary>
public readonly record struct AllocationRef : IEquatable<AllocationRef>
{
    /// <summary>
    /// default(AllocationRef) skips this constructor, so its Kind is null and its Id is Guid.Empty.
    /// </summary>
    private readonly string _kind;
    private readonly Guid _id;

    public AllocationRef(string kind, Guid id)
    {
        if (string.IsNullOrWhiteSpace(kind))
        {
            throw new ArgumentException(
                "Une ventilation a un type.", nameof(kind));
        }

        // Guid.Empty counts as absent here, as in Of and IsWellFormed.
        if (id == Guid.Empty)
        {
            throw new ArgumentException(
                "Une ventilation a un identifiant.", nameof(id));
        }

        // Normalizing after the checks makes equality ignore case and outer spaces: " Lease " and
        // "lease" both store "lease" and compare equal.
        _kind = Normalize(kind);
        _id = id;
    }

    /// <summary>Le type de la ventilation (ex. "lease"). Normalisé.</summary>
    public string Kind => _kind;

    /// <summary>L'identifiant de la ventilation. Jamais absent.</summary>
    public Guid Id => _id;

    /// <summary>
    /// Crée une référence uniquement si les deux parties sont présentes,
    /// vides (<c>null</c> ou <c>Guid.Empty</c>) ou absentes sinon.
    /// </summary>
    public static AllocationRef? Of(string? kind, Guid? id)
    {
        // A half-filled pair returns null just like an empty one; IsWellFormed is what tells the
        // two apart.
        if (!string.IsNullOrWhiteSpace(kind)
            && id is { } value
            && value != Guid.Empty)
        {
            return new AllocationRef(kind, value);
        }

        return null;
    }

    /// <summary>
    /// Indique si les deux parties sont soit présentes, soit absentes.
    /// </summary>
    public static bool IsWellFormed(string? kind, Guid? id) =>
        string.IsNullOrWhiteSpace(kind) == (id is not { } value || value == Guid.Empty);

    /// <summary>
    /// Forme canonique d'un type : sans espace ni casse.
    /// </summary>
    public static string Normalize(string kind) =>
        kind.Trim().ToLowerInvariant();

    /// <summary>
    /// Représentation <c>"type:id"</c>.
    /// </summary>
    public override string ToString() => $"{Kind}:{Id}";
}
