using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;
using CytaVex.Domain;

namespace CytaVex.Accounting;

/// <summary>
/// Écriture comptable: balanced debit and credit lines in one journal on one date. A posted entry
/// is never edited; it is reversed by another entry that points back at it.
/// </summary>
[Table("JournalEntries")]
public class JournalEntry : CompanyEntityBase<Guid>
{
    public DateTime Date { get; set; }

    public JournalCode JournalCode { get; set; }

    [MaxLength(500)]
    public string Description { get; set; }

    /// <summary>The source document the entry was generated from (e.g. "INV:{id}").</summary>
    [MaxLength(200)]
    public string Reference { get; set; }

    public bool IsReversed { get; set; }

    public Guid? ReversalOfEntryId { get; set; }

    public List<JournalLine> Lines { get; set; } = new();
}

/// <summary>
/// One debit or credit of an entry on one account; lettered lines carry their letter code.
/// </summary>
[Table("JournalLines")]
public class JournalLine : FullAuditedEntity<Guid>
{
    public Guid? CompanyId { get; set; }

    public Guid JournalEntryId { get; set; }

    [ForeignKey(nameof(JournalEntryId))]
    public JournalEntry JournalEntry { get; set; }

    public Guid AccountId { get; set; }

    [Column(TypeName = "decimal(18,2)")]
    public decimal Debit { get; set; }

    [Column(TypeName = "decimal(18,2)")]
    public decimal Credit { get; set; }

    /// <summary>Lettrage: the lines that settle each other share one code.</summary>
    [MaxLength(20)]
    public string LetterCode { get; set; }

    public DateTime? LetteredAt { get; set; }
}
