/*
 * HashesAsync returns an int-keyed map of hash strings for one entity. UpsertAsync stores one
 * model's chunks, and SearchAsync returns hits for a query vector among the allowed kinds, eight
 * by default.
 */
namespace CytaVex.Ai;

/// <summary>Stockage des vecteurs d'embedding par entité et recherche sémantique.</summary>
public interface IAiEmbeddingStore
{
    Task<IReadOnlyDictionary<int, string>> HashesAsync(string entityKind, Guid entityId);

    Task<UpsertOutcome> UpsertAsync(string entityKind, Guid entityId, string model, IReadOnlyList<EmbeddedChunk> chunks);

    Task DeleteAsync(string entityKind, Guid entityId);

    Task<IReadOnlyList<SemanticHit>> SearchAsync(float[] query, IReadOnlyCollection<string> allowedKinds, int top = 8);
}
