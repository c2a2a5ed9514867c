using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients;
using CytaVex.Crm.Dtos;

namespace CytaVex.Crm;

/// <summary>
/// The interaction ledger and the owner attribution, for clients and suppliers alike.
/// </summary>
public interface IPartyInteractionAppService
{
    /// <summary>
    /// Every activity a person has taken part in, newest first.
    /// </summary>
    Task<List<PartyInteractionDto>> GetTimelineAsync(PartyRef party);

    /// <summary>The subject's events, newest first.</summary>
    Task<List<PartyInteractionDto>> GetSubjectTimelineAsync(ActivitySubjectType subjectType, Guid subjectId);

    /// <summary>Records an event against the subject.</summary>
    Task LogSubjectEventAsync(ActivitySubjectType subjectType, Guid subjectId, string subject, string? notes = null);

    /// <summary>
    /// Records a note against the subject and returns the recorded item.
    /// </summary>
    Task<PartyInteractionDto> LogSubjectNoteAsync(ActivitySubjectType subjectType, Guid subjectId, string subject, string? notes = null);
    /// <summary>
    /// Null when no activity has this id.
    /// </summary>
    Task<PartyInteractionDto?> GetInteractionAsync(Guid id);

    /// <summary>
    /// Records an activity and returns the created item.
    /// </summary>
    Task<PartyInteractionDto> LogAsync(CreatePartyInteractionDto input);

    /// <summary>
    /// Edits an activity's own columns.
    /// </summary>
    Task<PartyInteractionDto> UpdateInteractionAsync(EditPartyInteractionDto input);

    /// <summary>Removes an activity.</summary>
    Task DeleteAsync(Guid id);

    /// <summary>
    /// Follow-ups currently due, dated on or before <paramref name="dueBefore"/>, filtered to
    /// one owner and/or one person kind when those are given.
    /// </summary>
    Task<List<FollowUpDto>> GetDueFollowUpsAsync(DateTime? dueBefore = null, long? assignedToUserId = null, PartyType? partyType = null);

    /// <summary>
    /// Filtered follow-up items with their status.
    /// </summary>
    Task<List<FollowUpDto>> GetFollowUpsAsync(FollowUpQueryDto input);

    /// <summary>An activity by its id, as a follow-up item.</summary>
    Task<FollowUpDto?> GetFollowUpAsync(Guid interactionId);

    /// <summary>Closes a follow-up as done.</summary>
    Task CompleteFollowUpAsync(Guid interactionId);

    /// <summary>Cancels a follow-up.</summary>
    Task CancelFollowUpAsync(Guid interactionId);

    /// <summary>Moves a follow-up's due date.</summary>
    Task RescheduleFollowUpAsync(Guid interactionId, DateTime newDate);

    /// <summary>The whole pipeline with how many people sit on each stage.</summary>
    Task<List<PipelineStageDto>> GetPipelineAsync(PartyType partyType);

    /// <summary>
    /// Moves a person to another pipeline status.
    /// </summary>
    Task SetStatusAsync(PartyRef party, int status, LossReason lossReason = LossReason.None, string? lossNote = null);

    /// <summary>Who is working the person now; null clears them back to unassigned.</summary>
    Task AssignOwnerAsync(PartyRef party, long? userId);

    Task<long?> GetOwnerAsync(PartyRef party);

    /// <summary>The person's current pipeline status.</summary>
    Task<int> GetStatusAsync(PartyRef party);
}
