using System;

namespace CytaVex.Carriers;

/// <summary>
/// default(CarrierRef) skips the constructor, so its Kind is null and its Id is Guid.Empty.
/// </summary>
public readonly record struct CarrierRef : IEquatable<CarrierRef> {
    /// <summary>
    /// Nom de l'entité porteuse. Normalisé pour reconstituer la même chaîne de la création
    /// d'une fiche à la reprise de ses données.
    /// </summary>
    private readonly string kind;

    /// <summary>
    /// Identifiant de l'entité porteuse ; jamais <see cref="Guid.Empty"/>.
    /// </summary>
    private readonly Guid id;

    /**
     * @throws ArgumentException Si le porteur est sans type ou avec un identifiant sans valeur.
     */
    public CarrierRef(string kind, Guid id) {
        if (string.IsNullOrWhiteSpace(kind)) {
            throw new ArgumentException("Un porteur a un type.", nameof(kind));
        }
        if (id == Guid.Empty) {
            throw new ArgumentException("Un porteur a un identifiant.", nameof(id));
        }

        // " Promotion " is stored as "promotion", which is the exact value PromotionId compares
        // against.
        this.kind = Normalize(kind);
        this.id = id;
    }

    public string Kind => kind;

    public Guid Id => id;

    /// <summary>
    /// Identifiant de la promotion portée, <c>null</c> hors porteur par promotion.
    /// </summary>
    public Guid? PromotionId => Kind == "promotion" ? Id : null;

    /// <summary>
    /// Porteur à partir de son type et de son identifiant bruts, dont ceux de la base
    /// (<c>CarrierKind</c>, <c>CarrierId</c>). <c>null</c> si le type ou l'identifiant est absent.
    /// </summary>
    public static CarrierRef? Of(string? kind, Guid? id) {
        // Returns null instead of throwing, and also when only one part is present. Callers must
        // check IsWellFormed to tell a half-typed record from an untyped one.
        return string.IsNullOrWhiteSpace(kind) || id == null || id == System.Guid.Empty
            ? null
            : new CarrierRef(kind, id.Value);
    }

    /// <summary>
    /// Le type et l'identifiant vont en tout ou rien. Un seul des deux, c'est un typage
    /// à moitié fait : un identifiant seul ne désigne pas l'entité, et un type seul ne
    /// croise rien à la base.
    /// </summary>
    public static bool IsWellFormed(string? kind, Guid? id) {
        // Both parts present or both absent passes, so a null kind with a null id is well formed,
        // but "promotion" with Guid.Empty is not. An empty Guid counts as absent.
        return (string.IsNullOrWhiteSpace(kind)) == (id == null || id == System.Guid.Empty);
    }

    /**
     * @throws ArgumentException Si le porteur est sans type ou avec un identifiant sans valeur.
     */
    public static void Validate(string kind, Guid id) {
        _ = new CarrierRef(kind, id);
    }

    /***[ Utilitaires ]*******************************************************/

    public static string Normalize(string kind) {
        return kind.Trim().ToLowerInvariant();
    }

    public override string ToString() {
        return $"{Kind}:{Id}";
    }
}
