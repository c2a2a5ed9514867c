using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Domain;

namespace CytaVex.Ai;

/// <summary>
/// One embedded chunk of a record's text: the vector the semantic search compares, and the hash
/// of the text it was made from so an unchanged chunk is not embedded again.
/// </summary>
[Table("Embeddings", Schema = "ai")]
public class AiEmbedding : FullAuditedEntity<Guid>
{
    public Guid? CompanyId { get; set; }

    [Required, MaxLength(50)]
    public string EntityKind { get; set; } = string.Empty;

    public Guid EntityId { get; set; }

    public int Chunk { get; set; }

    public string Text { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? Model { get; set; }

    [MaxLength(64)]
    public string ContentHash { get; set; } = string.Empty;

    /// <summary>The vector as little-endian single-precision floats.</summary>
    public byte[] Vector { get; set; } = Array.Empty<byte>();
}
