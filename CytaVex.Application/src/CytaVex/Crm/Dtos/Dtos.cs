/*
 * Data shapes passed between the CRM services and their callers: logged party interactions with
 * their follow-up, property and viewing details, the follow-up list and its query filter,
 * per-status pipeline counts, and scored matches between clients and properties. Creating and
 * editing an interaction share one set of fields. The read shape names the party by type and id
 * rather than by a PartyRef. Only two members compute anything: the match label and the emptiness
 * test on match criteria.
 */
using System;
using System.Collections.Generic;
using CytaVex.Domain;

namespace CytaVex.Crm.Dtos;

/// <summary>
/// Read shape of a stored interaction. Beyond the create fields it carries audit data such as the
/// performer, the modification time and a before/after status pair kept as plain nullable integers.
/// </summary>
public class PartyInteractionDto : EntityDto<Guid>
{
    public PartyType PartyType { get; set; }
    public Guid PartyId { get; set; }
    public InteractionType Type { get; set; }
    public InteractionDirection Direction { get; set; }
    public InteractionOutcome Outcome { get; set; }
    public string? Subject { get; set; }
    public string? Notes { get; set; }
    public DateTime OccurredAt { get; set; }
    public int DurationMinutes { get; set; }
    public DateTime? FollowUpDate { get; set; }
    public string? FollowUpNote { get; set; }
    public bool IsFollowUpCompleted { get; set; }
    public long? FollowUpAssignedToUserId { get; set; }
    public FollowUpPriority FollowUpPriority { get; set; }
    public FollowUpRecurrence FollowUpRecurrence { get; set; }
    public PropertyKind? PropertyKind { get; set; }
    public Guid? PropertyId { get; set; }
    public string? PropertyName { get; set; }
    public ViewingFeedback ViewingFeedback { get; set; }
    public long? PerformedByUserId { get; set; }
    public bool IsSystemGenerated { get; set; }
    public Guid? AttachmentId { get; set; }
    public int? PreviousStatus { get; set; }
    public int? NewStatus { get; set; }
    public DateTime? LastModificationTime { get; set; }
    public Guid? AgendaId { get; set; }
    public string? PerformedByName { get; set; }
}

/// <summary>
/// Reuses every create field and adds the Id to target and IsFollowUpCompleted, so a follow-up can
/// be marked done only through an edit, never at creation.
/// </summary>
public class EditPartyInteractionDto : CreatePartyInteractionDto
{
    public Guid Id { get; set; }
    public bool IsFollowUpCompleted { get; set; }
}

public class CreatePartyInteractionDto
{
    /// <summary>
    /// Because of the null-forgiving default, a new instance holds null here until a caller sets
    /// it, and nothing in this class enforces that it is set.
    /// </summary>
    public PartyRef Party { get; set; } = default!;
    public InteractionType Type { get; set; }
    public InteractionDirection Direction { get; set; }
    public InteractionOutcome Outcome { get; set; }
    public string? Subject { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Defaults to the local clock when the object is built, so leaving it unset records that
    /// moment rather than the real time of the interaction.
    /// </summary>
    public DateTime OccurredAt { get; set; } = DateTime.Now;
    public int DurationMinutes { get; set; }
    public DateTime? FollowUpDate { get; set; }
    public string? FollowUpNote { get; set; }
    public long? FollowUpAssignedToUserId { get; set; }
    /// <summary>
    /// This is the only enum in the class with an explicit default; the other enums start at their
    /// zero value.
    /// </summary>
    public FollowUpPriority FollowUpPriority { get; set; } = FollowUpPriority.Normal;
    public FollowUpRecurrence FollowUpRecurrence { get; set; }
    public bool IsSystemGenerated { get; set; }
    public PropertyKind? PropertyKind { get; set; }
    public Guid? PropertyId { get; set; }
    public string? PropertyName { get; set; }
    public ActivitySubjectType? SubjectType { get; set; }
    public Guid? SubjectId { get; set; }
    public ViewingFeedback ViewingFeedback { get; set; }
    public Guid? AttachmentId { get; set; }
}

public class FollowUpQueryDto
{
    public DateTime? DueBefore { get; set; }
    public long? AssignedToUserId { get; set; }
    public PartyType? PartyType { get; set; }
    public bool IncludeCompleted { get; set; }
    public Guid? InteractionId { get; set; }
}

public class FollowUpDto
{
    public PartyType PartyType { get; set; }
    public Guid PartyId { get; set; }
    public string PartyName { get; set; } = default!;
    public string? PartyPhone { get; set; }
    public DateTime DueDate { get; set; }
    public string? Note { get; set; }
    public int Status { get; set; }
    public long? AssignedToUserId { get; set; }
    /// <summary>
    /// IsOverdue and IsCompleted are independent flags that this class sets neither way.
    /// </summary>
    public bool IsOverdue { get; set; }
    public bool IsCompleted { get; set; }
    public Guid InteractionId { get; set; }
    public string? Subject { get; set; }
    public FollowUpPriority Priority { get; set; }
    public FollowUpRecurrence Recurrence { get; set; }
    public bool IsSystemGenerated { get; set; }
    public long? ResponsibleUserId { get; set; }

    public string? ResponsibleName { get; set; }
}

public class PipelineStageDto
{
    public PartyType PartyType { get; set; }
    public int Status { get; set; }
    public int Count { get; set; }
}

public class PropertyMatchDto
{
    public Guid PropertyId { get; set; }
    public PropertyKind Kind { get; set; }
    public string Name { get; set; } = default!;

    /// <summary>Programme parent pour un appartement ; vide sinon.</summary>
    public string? ProjectName { get; set; }
    /// <summary>
    /// Unlike ProjectName, this is not nullable, so an instance with no programme set holds
    /// Guid.Empty here.
    /// </summary>
    public Guid ProjectId { get; set; }

    /// <summary>The name followed by its programme, when there is one.</summary>
    public string Label => string.IsNullOrWhiteSpace(ProjectName) ? Name : $"{Name} — {ProjectName}";

    public decimal Price { get; set; }
    public double Size { get; set; }
    public string? TypeName { get; set; }
    public bool IsNightly { get; set; }
    public int Score { get; set; }
    /// <summary>
    /// Starts as an empty list, so Reasons is never null on a freshly built match and callers can
    /// add to it directly.
    /// </summary>
    public List<string> Reasons { get; set; } = new();
    public bool IsWithinBudget { get; set; }
    public bool IsStretch { get; set; }
}

public class ClientMatchDto
{
    public Guid ClientId { get; set; }
    public string FullName { get; set; } = default!;
    public string? Phone { get; set; }
    public int Score { get; set; }
    public int Status { get; set; }
    public List<string> Reasons { get; set; } = new();
}

public class ClientAlertDto
{
    public Guid ClientId { get; set; }
    public string FullName { get; set; } = default!;
    public int MatchCount { get; set; }
    public string? TopPropertyName { get; set; }
}

public class MatchCriteriaDto
{
    public decimal? BudgetMin { get; set; }
    public decimal? BudgetMax { get; set; }
    public PropertyKind? PreferredPropertyKind { get; set; }
    public double? MinSize { get; set; }
    public Guid? PreferredProjectId { get; set; }
    /// <summary>
    /// True only when all five criteria are null. Any set value counts, so BudgetMax = 0 or MinSize
    /// = 0 still makes the criteria non-empty.
    /// </summary>
    public bool IsEmpty => BudgetMin is null && BudgetMax is null &&
                           PreferredPropertyKind is null && MinSize is null &&
                           PreferredProjectId is null;
}
