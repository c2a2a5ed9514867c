using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Enums;

namespace CytaVex.Files;

/// <summary>
/// Stored in the "file" schema, table "Files".
/// </summary>
[Table("Files", Schema = "file")]
public class File : CompanyEntityBase<Guid>
{
    public string ContentType { get; set; } = null!;
    public long Length { get; set; }
    /// <summary>
    /// new hides the base class Name; code typed as the base reads the other property.
    /// </summary>
    public new string Name { get; set; } = null!;
    public string FileName { get; set; } = null!;
    /// <summary>
    /// Content can be null even though the property is declared non-null, so check StoragePath
    /// before reading it.
    /// </summary>
    public string FileKey { get; set; } = null!;
    public string? Url { get; set; }

    /// <summary>The category that files this document under its owner's dossier.
    /// Null = legacy/uncategorised — such a file surfaces at the owner's root.</summary>
    public string? DocumentType { get; set; }

    /// <summary>The content; null once the row has been moved to the disk store
    /// (see <see cref="StoragePath"/>).</summary>
    public byte[] Content { get; set; } = null!;

    /// <summary>Relative path under the store root.</summary>
    public string? StoragePath { get; set; }

    /// <summary>The moment a document became missing for the counterpart:
    /// recorded once, not recomputed per request.
    /// </summary>
    public DateTime? LostAt { get; set; }

    /// <summary>The document's own printed end date (ID card expiry,
    /// passport expiry, ...). NULL = never read or not legible.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }

    /// <summary>The document's own text, extracted once and stored with the row.
    /// </summary>
    public string? AiReadText { get; set; }

    /// <summary>
    /// Unlike the read fields around it, the summary carries no documented null meaning.
    /// </summary>
    public string? AiReadSummary { get; set; }

    /// <summary>When the assistant last read this version: NULL = never read
    /// for this version.
    /// </summary>
    public DateTime? AiReadAt { get; set; }

    /// <summary>How the read was done; NULL with AiReadAt NULL = no read
    /// attempted yet.
    /// </summary>
    public string? AiReadModel { get; set; }

    /// <summary>Why the read failed — NULL otherwise.
    /// </summary>
    public string? AiReadFailure { get; set; }

    /// <summary>
    /// Versions of one document link through ParentFileId; AiRead fields describe only this
    /// version.
    /// </summary>
    public int Version { get; set; }
    public Guid? ParentFileId { get; set; }
    public Module? Module { get; set; }
    public Guid? ModuleId { get; set; }

    // Read by the semantic cards (SemanticCardsService): the same values under the card's names, and
    // the identity paper's number, authority and start of validity.
    public Module? FileKindKind => Module;
    public string? TypeOfDocument => DocumentType;
    public long FileSize => Length;
    public DateTime? ValidityDate => ExpiryDate;
    [NotMapped] public string? IdentityNumber { get; set; }
    [NotMapped] public string? IssuingAuthority { get; set; }
    [NotMapped] public string? Number { get; set; }
    [NotMapped] public DateTime? ValidityDateFrom { get; set; }
}
