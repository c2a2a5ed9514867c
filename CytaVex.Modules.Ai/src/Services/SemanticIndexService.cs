using CytaVex.Ai;

namespace CytaVex.Modules.Ai.Services;

/// <summary>
/// Index plongé incrémental, alimenté par le moteur local.
/// Il consomme le contrat neutre <see cref="ISemanticCardsService"/> de l'application : les
/// fiches lui viennent de là et l'index n'écrit que dans son propre magasin de plongements.
/// 
/// Une passe: les cartes modifiées depuis le curseur, regroupées par chunk (hash inchangé via
/// <see cref="IAiEmbeddingStore.HashesAsync"/> → rien), plongées par lots puis écrites avec
/// leurs hashes ; les cartes supprimées voient leurs plongements quitter
/// l'index. Un seul passage à la fois (<see cref="OnePass"/>) : une passe lancée pendant
/// une autre est refusée.
/// </summary>
public class SemanticIndexService : ISemanticIndexer
{
    /// <summary>Taille du lot plongé dans un seul appel du moteur.</summary>
    private const int BatchSize = 16;

    /// <summary>Verrou d'unique passe : plus d'une lancée → la suivante passe son tour.</summary>
    private static readonly SemaphoreSlim OnePass = new(1, 1);

    private readonly IAiProvider _provider;
    private readonly ISemanticCardsService _cards;
    private readonly IAiEmbeddingStore _store;

    public SemanticIndexService(IAiProvider provider, ISemanticCardsService cards, IAiEmbeddingStore store)
    {
        _provider = provider;
        _cards = cards;
        _store = store;
    }

    public async Task<SemanticIndexOutcome> RunAsync(
        DateTime? since, CancellationToken cancellationToken = default)
    {
        if (_provider is not IAiEmbeddingProvider embedder)
            return new SemanticIndexOutcome(0, 0, 0, "plongements indisponibles sans moteur local");
        // Checked before taking the lock, so a missing embedder never blocks another pass.
        if (!await OnePass.WaitAsync(TimeSpan.Zero, cancellationToken))
            return new SemanticIndexOutcome(0, 0, 0, "une passe d'indexation est déjà en cours");
        try { return await RunLockedAsync(since, embedder, cancellationToken); }
        finally { OnePass.Release(); }
    }

    private async Task<SemanticIndexOutcome> RunLockedAsync(
        DateTime? since, IAiEmbeddingProvider embedder, CancellationToken cancellationToken)
    {
        var cards = await _cards.ChangedAsync(since);

        var skipped = 0;
        var pending = new List<(string Kind, Guid Id, List<(int Chunk, string Text, string Hash)> Chunks)>();
        // Une carte peut compter plusieurs chunks ; un plongement inchangé n'est pas refait.
        foreach (var group in cards
                     .Where(card => !string.IsNullOrWhiteSpace(card.Text))
                     .GroupBy(card => (card.EntityKind, card.EntityId)))
        {
            var chunks = group
                .OrderBy(card => card.Chunk)
                .Select(card => (card.Chunk, card.Text, Hash: AiVector.Hash(card.Text)))
                .ToList();
            var existing = await _store.HashesAsync(group.Key.EntityKind, group.Key.EntityId);
            // Comparing counts as well forces a re-embed when a record now has fewer chunks than
            // are stored.
            if (existing.Count == chunks.Count
                && chunks.All(chunk => existing.TryGetValue(chunk.Chunk, out var hash) && hash == chunk.Hash))
            {
                skipped++;
                continue;
            }
            pending.Add((group.Key.EntityKind, group.Key.EntityId, chunks));
        }

        var indexed = 0;
        // Batches count records, not texts: 40 pending records give batches of 16, 16 and 8, and
        // one call may embed more than 16 texts.
        foreach (var batch in pending.Chunk(BatchSize))
        {
            // Batches written before a cancellation or failure stay in the store.
            cancellationToken.ThrowIfCancellationRequested();
            var inputs = batch.SelectMany(entity => entity.Chunks.Select(chunk => chunk.Text)).ToList();
            var embeddings = await embedder.EmbedAsync(inputs, cancellationToken);
            if (!embeddings.Succeeded)
                return new SemanticIndexOutcome(indexed, skipped, 0, embeddings.Failure);

            // The cursor reads vectors in the same flattened order used to build the inputs.
            var cursor = 0;
            foreach (var entity in batch)
            {
                await _store.UpsertAsync(entity.Kind, entity.Id, embeddings.Model,
                    entity.Chunks.Select(chunk =>
                        new EmbeddedChunk(chunk.Chunk, chunk.Text, embeddings.Vectors[cursor++], chunk.Hash)).ToList());
                indexed++;
            }
        }

        var removed = 0;
        // Deletions are only handled when a cursor is given; a pass with a null cursor removes
        // nothing.
        if (since is { } at)
        {
            foreach (var tombstone in await _cards.DeletedAsync(at))
            {
                await _store.DeleteAsync(tombstone.EntityKind, tombstone.EntityId);
                removed++;
            }
        }
        return new SemanticIndexOutcome(indexed, skipped, removed, null);
    }
}
