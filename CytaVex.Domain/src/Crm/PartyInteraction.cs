using CytaVex.Clients;
using CytaVex.Company;
using CytaVex.Suppliers;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Crm;

/// <summary>One logged interaction with a Party.</summary>
[Table("PartyInteractions", Schema = "crm")]
public class PartyInteraction : CompanyEntityBase<Guid>
{
    /// <summary>Set for a Client interaction.</summary>
    public Guid? ClientId { get; set; }
    /// <summary>
    /// Exactly one of ClientId and SupplierId is expected to identify the party.
    /// </summary>
    public virtual Client? Client { get; set; }

    /// <summary>Which domain entity this interaction is about.</summary>
    public ActivitySubjectType? SubjectType { get; set; }
    public Guid? SubjectId { get; set; }

    /// <summary>Set for a Supplier interaction; see <see cref="PartyType"/>.</summary>
    public Guid? SupplierId { get; set; }
    public virtual Supplier? Supplier { get; set; }

    [NotMapped]
    public PartyType PartyType => SupplierId.HasValue ? Crm.PartyType.Supplier : Crm.PartyType.Client;

    [NotMapped]
    public Guid PartyId => SupplierId ?? ClientId ?? Guid.Empty;

    public InteractionType Type { get; set; }
    public InteractionDirection Direction { get; set; }
    public InteractionOutcome Outcome { get; set; }
    public string? Subject { get; set; }
    public string? Notes { get; set; }
    public int DurationMinutes { get; set; }
    /// <summary>
    /// UTC default; Deal.CreationTime and EmailLogEntry.SentAt use local time.
    /// </summary>
    public DateTime OccurredAt { get; set; } = DateTime.UtcNow;
    public DateTime? FollowUpDate { get; set; }
    public string? FollowUpNote { get; set; }
    public bool IsFollowUpCompleted { get; set; }
    public FollowUpPriority FollowUpPriority { get; set; } = FollowUpPriority.Normal;
    public FollowUpRecurrence FollowUpRecurrence { get; set; }

    /// <summary>
    /// Null for system-generated entries.
    /// </summary>
    public long? PerformedByUserId { get; set; }

    /// <summary>True for an entry stamped automatically rather than logged by
    /// a user.</summary>
    public bool IsSystemGenerated { get; set; }

    /// <summary>The property this interaction is about.</summary>
    public PropertyKind? PropertyKind { get; set; }
    public Guid? PropertyId { get; set; }
    public string? PropertyName { get; set; }

    /// <summary>Outcome of a property viewing, distinct from
    /// <see cref="Outcome"/>, which describes the communication attempt.</summary>
    public ViewingFeedback ViewingFeedback { get; set; }

    /// <summary>Optional attachment link.</summary>
    public Guid? AttachmentId { get; set; }

    /// <summary>Optional status pair: the property's status before/after this
    /// interaction's save.</summary>
    public int? PreviousStatus { get; set; }
    /// <summary>
    /// Stored as int rather than enum so that different property kinds can share the column.
    /// </summary>
    public int? NewStatus { get; set; }

    /// <summary>Link to the agenda event, when one was registered.</summary>
    public Guid? AgendaId { get; set; }
}
