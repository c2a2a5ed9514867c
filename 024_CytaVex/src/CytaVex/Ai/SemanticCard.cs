namespace CytaVex.Ai;

/// <summary>The readable text that stands for one entity.</summary>
/// <param name="EntityKind">The kind of entity the card describes.</param>
/// <param name="EntityId">The entity the card describes.</param>
/// <param name="Text">The card's text.</param>
/// <param name="Chunk">Which card, for an entity that produces more than one.</param>
public sealed record SemanticCard(string EntityKind, Guid EntityId, string Text, int Chunk = 0);
