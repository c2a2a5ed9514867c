using System;
using System.Collections.Generic;

namespace CytaVex.Modules.Accounting.Services;

/// <summary>Champs promus (vendor, no, date, totaux), les articles déchiffrés et les
/// incohérences arithmétiques constatées.</summary>
public sealed class InvoiceExtractionDto
{
    /// <summary>
    /// Every field is nullable because extraction may not find it on the document.
    /// </summary>
    public string? SupplierName { get; set; }
    public string? InvoiceNumber { get; set; }
    public DateTime? InvoiceDate { get; set; }
    public decimal? TotalExclTax { get; set; }
    public decimal? TotalVat { get; set; }
    public decimal? TotalInclTax { get; set; }
    public decimal? RetentionPercent { get; set; }
    public List<ExtractedLineDto> Lines { get; set; } = new();
    /// <summary>Décalages entre un total annoncé et la somme des articles déchiffrés.</summary>
    public List<string> Warnings { get; set; } = new();
    /// <summary>
    /// Guid.Empty when no journal entry has been set.
    /// </summary>
    public Guid JournalEntryId { get; set; }
    /// <summary>« Ce document n'est pas une facture ».</summary>
    public bool IsRejected { get; set; }
    /// <summary>
    /// Meant to go with IsRejected as the reason for the rejection.
    /// </summary>
    public string? RejectionKey { get; set; }
}
