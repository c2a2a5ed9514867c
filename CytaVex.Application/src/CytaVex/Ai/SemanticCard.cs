namespace CytaVex.Ai;

/// <summary>The readable text that stands for one entity.</summary>
/// <param name="EntityKind">The kind of entity the card describes.</param>
/// <param name="EntityId">The entity the card describes.</param>
/// <param name="Text">The card's text.</param>
/// <param name="Chunk">Which card, for an entity that produces more than one.</param>
public sealed record SemanticCard(string EntityKind, Guid EntityId, string Text, int Chunk = 0)
{
    /// <summary>A card from its title and its details: its text reads « title — details ».</summary>
    public SemanticCard(string entityKind, Guid entityId, string title, string details)
        : this(entityKind, entityId, string.IsNullOrWhiteSpace(details) ? title ?? string.Empty : $"{title} — {details}")
    {
    }

    // What a document's card read out of its text, beside the text.
    public string? Kind { get; init; }
    public string? DocumentNumber { get; init; }
    public bool Extracted { get; init; }
    public bool Expired { get; init; }
    public decimal? Amount { get; init; }
    public string? Currency { get; init; }
    public DateTime? DocumentDate { get; init; }
    public string? Parties { get; init; }
    public bool HasTable { get; init; }
}
