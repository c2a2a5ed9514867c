using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Accounting;

/// <summary>
/// A ledger-review finding on an entry that a user justified, so the rule no longer flags it.
/// </summary>
[Table("ReviewDismissals", Schema = "acc")]
public class ReviewDismissal : CompanyEntityBase<Guid>
{
    public Guid JournalEntryId { get; set; }

    [Required, MaxLength(100)]
    public string RuleKey { get; set; }

    [MaxLength(1000)]
    public string Comment { get; set; }

    public DateTime JustifiedAt { get; set; }

    [MaxLength(200)]
    public string JustifiedBy { get; set; }
}
