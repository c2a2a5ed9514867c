namespace CytaVex.Ai;

/// <summary>Fiches à indexer : modifiées et supprimées depuis une date.</summary>
public interface ISemanticCardsService
{
    /// <summary>
    /// A null since returns every card, not just the changed ones.
    /// </summary>
    Task<IReadOnlyList<SemanticCard>> ChangedAsync(DateTime? since);

    /// <summary>
    /// Each pair holds an entity kind and an id, matching the embedding store's keys.
    /// </summary>
    Task<IReadOnlyList<(string EntityKind, Guid EntityId)>> DeletedAsync(DateTime since);
}
