using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Clients;
using CytaVex.Company;

namespace CytaVex.Crm;

/// <summary>A prospect's buying journey — one Client, potentially several deals over
/// their lifetime.</summary>
[Table("Deals", Schema = "crm")]
public class Deal : CompanyEntityBase<Guid>
{
    /// <summary>
    /// ClientId and Client must describe the same client; Client is never null once loaded.
    /// </summary>
    public Guid ClientId { get; set; }
    public virtual Client Client { get; set; } = null!;
    public string? Title { get; set; }
    public DealStage Stage { get; set; }

    /// <summary>The deal's selected property.</summary>
    public PropertyKind? PropertyKind { get; set; }
    /// <summary>
    /// PropertyKind, PropertyId and PropertyName together identify the selected property.
    /// </summary>
    public Guid? PropertyId { get; set; }
    public string? PropertyName { get; set; }

    public decimal? Amount { get; set; }
    public DateTime? ExpectedCloseDate { get; set; }
    public LossReason LossReason { get; set; }
    public string? LossNote { get; set; }
    /// <summary>
    /// Set from local time, unlike PartyInteraction.OccurredAt, which uses UTC.
    /// </summary>
    public DateTime CreationTime { get; set; } = DateTime.Now;
    public DateTime? ClosedAt { get; set; }
    public int? Score { get; set; }

    // Read by the semantic cards (SemanticCardsService).
    public decimal? TargetAmount => Amount;
    public string? LostReason => LossNote;
    [NotMapped] public ClientSource? SourceKind { get; set; }
    [NotMapped] public string? CampaignName { get; set; }
    /// <summary>The client's name, kept with the deal.</summary>
    [NotMapped] public string? ClientName { get; set; }

    /// <summary>
    /// Any stage other than Won or Lost is open, so a new stage counts as open unless listed here.
    /// </summary>
    public bool IsOpen => Stage is not (DealStage.Won or DealStage.Lost);
}
