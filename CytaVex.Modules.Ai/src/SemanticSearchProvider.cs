using CytaVex.Ai;
using CytaVex.Modularity;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Logging;

namespace CytaVex.Modules.Ai;

/// <summary>
/// Source de recherche <b>sémantique</b> — fusionnée dans le Ctrl+K aux côtés de la recherche
/// textuelle. On embedde le terme (un seul appel IA), on retrouve les fiches les plus proches du
/// <b>sens</b> dans le magasin vectoriel, et on y offre la même navigation. Volontairement
/// prudent : silencieux sous seuil de pertinence, hors-ligne, sans IA ou sans embeddings — la
/// palette garde alors sa recherche textuelle seule.
/// </summary>
public class SemanticSearchProvider : ISearchProvider
{
    /// <summary>Types indexés : magasin · permission à voir · catégorie d'affichage.</summary>
    internal static readonly (string Kind, string Permission, string Category)[] Kinds =
    {
        ("client",    "Permissions.Clients.Clients.View",      "Clients"),
        ("supplier",  "Permissions.Suppliers.Suppliers.View",  "Suppliers"),
        ("project",   "Permissions.Projects.Projects.View",    "Projects"),
        ("deal",      "Permissions.Clients.Clients.View",      "CRM"),
        ("employee",  "Permissions.Hr.Employees.View",          "HR"),
        ("apartment", "Permissions.Projects.Projects.View",    "Projects"),
        ("lease",     "Permissions.Rentals.Leases.View",       "Rentals"),
        ("listing",   "Permissions.Listings.Listings",         "Rentals"),
        ("document",  "Permissions.Documents.Documents.View",  "Documents"),
    };

    /// <summary>
    /// Longueur mini du terme : en deçà (« Lou », « fac »), l'overlap de trigrammes piège sur
    /// l'overlap de lettres et fait surgir des faux proches — le Ctrl+K embedderait aussi à
    /// chaque frappe. La recherche sémantique est pour les <i>phrases</i> («réparation chauffage
    /// Lou-A2»), pas pour un fragment de nom.
    /// </summary>
    private const int MinTermLength = 5;

    /// <summary>
    /// Pertinence plancher (similarité d'embedding) : sous ce seuil, rien — un voisin les plus
    /// proches n'est pas « le résultat », c'est du bruit recraché avec aplomb.
    /// </summary>
    private const double MinScore = 0.35;

    private readonly IAiProvider _provider;
    private readonly IAiEmbeddingStore _store;
    private readonly AiGate _gate;
    private readonly IEntityUi _entityUi;
    private readonly Func<string, bool> _hasPermission;

    /// <summary>
    /// When no permission check is supplied, the current user's rights apply. Tests can inject
    /// their own check.
    /// </summary>
    public SemanticSearchProvider(IAiProvider provider, IAiEmbeddingStore store, AiGate gate,
                                  IEntityUi entityUi, Func<string, bool>? hasPermission = null)
    {
        _provider = provider;
        _store = store;
        _gate = gate;
        _entityUi = entityUi;
        // `PermissionConverter.CheckPermission` vérifie l'utilisateur courant — la sémantique
        // respecte donc les mêmes droits que les listes.
        _hasPermission = hasPermission ?? PermissionConverter.CheckPermission;
    }

    /// <summary>La sémantique ne propose pas d'entrée statique — elle naît du terme.</summary>
    public IEnumerable<SearchEntry> GetStaticEntries() => Array.Empty<SearchEntry>();

    /// <summary>
    /// Embedde le terme (un appel IA — le seul de la frappe), retrouve les plus proches dont
    /// l'utilisateur peut voir le type, ne garde que ce qui est réellement proche, puis ouvre
    /// la fiche de l'entité trouvée.
    /// </summary>
    public async Task<IReadOnlyList<SearchEntry>> SearchAsync(string term)
    {
        // Trimming happens before the length check, so "  fac  " counts as three characters and is
        // rejected. A null term also returns empty, with no AI call.
        term = term?.Trim();
        if (term is null || term.Length < MinTermLength || !_gate.IsAvailable)
            return Array.Empty<SearchEntry>();
        // A provider that cannot produce embeddings leaves the palette with its text search only.
        // It is not an error.
        if (_provider is not IAiEmbeddingProvider embedder)
            return Array.Empty<SearchEntry>();

        // Only kinds whose permission the current user holds are searched and can be displayed.
        // The category lookup for each result depends on this same list, so a hit's kind is
        // expected to be in it.
        var allowed = Kinds.Where(kind => _hasPermission(kind.Permission)).ToList();
        if (allowed.Count == 0) return Array.Empty<SearchEntry>();

        try
        {
            // This is the only AI call per search. One term in gives one vector out, so a success
            // with no vectors is treated as no result.
            var embedding = await embedder.EmbedAsync(new[] { term });
            if (!embedding.Succeeded || embedding.Vectors.Count == 0) return Array.Empty<SearchEntry>();

            // Six nearest neighbours at most are requested; the score floor below can shrink that
            // to zero entries. Only kinds that passed the permission filter are passed, so the
            // store never returns a type the user cannot view.
            var hits = await _store.SearchAsync(embedding.Vectors[0], allowed.Select(kind => kind.Kind).ToList(), 6);
            return hits.Where(hit => hit.Score >= MinScore).Select(hit => new SearchEntry
            {
                Text = Summarize(hit.Text),
                Prefix = "✦",
                Category = allowed.First(kind => kind.Kind == hit.EntityKind).Category,
                NavigateAsync = navigation => _entityUi.OpenDetailAsync(
                    new EntityRef(hit.EntityKind, hit.EntityId), navigation.Host),
            }).ToList();
        }
        catch (Exception ex)
        {
            // Any failure, including from the embedding call or the vector store, is logged and
            // yields an empty list. The palette never sees the exception.
            AppLog.Warning(ex, "Recherche sémantique en échec");
            return Array.Empty<SearchEntry>();
        }
    }

    /// <summary>Une ligne lisible pour la palette — l'aperçu indexé est déjà « Libellé — détail ».</summary>
    private static string Summarize(string text) =>
        text.Length > 90 ? text[..87].TrimEnd() + "…" : text;
}
