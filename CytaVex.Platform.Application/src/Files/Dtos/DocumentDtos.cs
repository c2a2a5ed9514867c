/*
 * Data shapes for the document store, with no behaviour of their own. A paged request carries a
 * search text, module and type filters, sorting and paging, and a page result returns the matching
 * items with filter lists and counters. Other types hold a file's raw bytes or a version's details
 * without its content.
 */
using CytaVex.Enums;
using CytaVex.Lists;

namespace CytaVex.Files.Dtos;

public class DocumentItemDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// The required members must be set in the object initializer, or the code does not compile.
    /// </summary>
    public required string Name { get; set; }
    public required string FileName { get; set; }
    public required string ContentType { get; set; }
    public required string DocumentType { get; set; }
    public long Length { get; set; }
    public int Version { get; set; }
    public required string Url { get; set; }

    public Module? Module { get; set; }
    public Guid? ModuleId { get; set; }
    public DateTime CreationTime { get; set; }

    public string? OwnerName { get; set; }

    public DateTime? ExpiryDate { get; set; }

    /// <summary>
    /// Le fichier n'est connu que sur ce poste : il a été déposé alors que le serveur était injoignable et n'y est jamais remonté.
    /// </summary>
    public bool IsLocalOnly { get; set; }

    public string? AiReadSummary { get; set; }
}

public class PagedDocumentsRequestDto : ISortedRequest
{
    public string? Search { get; set; }
    public string? ModuleKey { get; set; }
    public string? DocumentType { get; set; }
    public string? SortKey { get; set; }
    public bool SortDescending { get; set; }
    /// <summary>
    /// Pages hold 12 items unless the caller sets another size. With SkipCount at 24, the request
    /// starts at the third page.
    /// </summary>
    public int MaxResultCount { get; set; } = 12;
    public int SkipCount { get; set; }
}

public class PagedDocumentsDto
{
    /// <summary>
    /// These lists start empty, so a default-built result never has a null list.
    /// </summary>
    public List<DocumentItemDto> Items { get; set; } = [];
    public List<string> ModuleKeys { get; set; } = [];
    public List<string> DocumentTypes { get; set; } = [];
    public int TotalCount { get; set; }

    public int StoreCount { get; set; }
    public int HiddenCount { get; set; }
    public long StoreSize { get; set; }
    public int MonthCount { get; set; }
}

/// <summary>
/// Unlike FileVersionDto, this type carries the content bytes themselves.
/// </summary>
public class FileDto : Domain.EntityDto<Guid>
{
    public string? FileName { get; set; }
    public string? ContentType { get; set; }
    public byte[]? Content { get; set; }
}

/// <summary>
/// Une version d'un document, sans son contenu.
/// </summary>
public sealed class FileVersionDto
{
    public Guid Id { get; set; }
    public int Version { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public long Length { get; set; }
    public DateTime FiledAt { get; set; }

    /// <summary>Vrai pour la version courante du document.</summary>
    public bool IsCurrent { get; set; }
}
