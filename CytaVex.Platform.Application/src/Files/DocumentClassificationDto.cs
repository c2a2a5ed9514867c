/*
 * Holds the result of classifying one document: its type or an unclassified flag, dates, lot
 * number, program name, amount, the parties named, a suggested module and owner label, and a
 * journal entry id.
 */
using System;
using System.Collections.Generic;
using CytaVex.Enums;

namespace CytaVex.Files;

public sealed class DocumentClassificationDto
{
    public string DocumentType { get; set; }

    public bool IsUnclassified { get; set; }

    public DateTime? DocumentDate { get; set; }

    public DateTime? ExpiryDate { get; set; }

    public string LotNumber { get; set; }

    public string ProgramName { get; set; }

    public decimal? Amount { get; set; }

    /// <summary>
    /// Starts as an empty list, so a new instance has no parties rather than null.
    /// </summary>
    public List<string> Parties { get; set; } = new();

    public Module? SuggestedModule { get; set; }

    public Guid? SuggestedModuleId { get; set; }

    public string SuggestedOwnerLabel { get; set; }

    public Guid JournalEntryId { get; set; }
}
