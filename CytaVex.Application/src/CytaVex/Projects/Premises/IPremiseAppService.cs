/*
 * Declares the premise service contract, with the same shape as the parking service. It covers
 * CRUD and paging, lookups by client and project, cancellation and removal by client or project.
 * It also has status changes, a reference price, payment schedules, payment transfer to another
 * client and a picture gallery. RemoveRange is the only synchronous member.
 */
using System.Collections.Generic;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects.Premises.Dtos;

namespace CytaVex.Projects.Premises;

public interface IPremiseAppService
{
    Task<GetPremiseDto> GetAsync(Guid id);

    Task<PagedResultDto<GetPremiseDto>> GetAllAsync(PagedInputDto input);

    Task<GetPremiseDto> CreateAsync(CreatePremiseDto input);

    Task UpdateAsync(EditPremiseDto input);

    Task DeleteAsync(Guid id);

    Task<GetPremiseDto> GetPremiseById(Guid premiseId);
    
    /// <summary>
    /// Takes the whole premise DTO rather than an id and reports the outcome as a bool.
    /// </summary>
    Task<bool> CancelLocalAsync(GetPremiseDto input);

    Task<List<GetPremiseDto>> GetLocalByProjectId(Guid projectId);

    Task<List<GetPremiseDto>> GetLocalsByProjectWithClientAttachedOrUnAttachedAsync(Guid projectId, Guid clientId);

    Task<List<GetPremiseDto>> GetPremisesByClient(Guid clientId);

    Task<List<GetPremiseDto>> GetSolidPremisesByClient(Guid projectId);

    Task<bool> RemovedClientLocalByClientIdAsync(Guid clientId);

    Task<bool> RemovedLocalByProjectId(Guid projectId);

    void RemoveRange(List<EditPremiseDto> premises);

    /// <summary>
    /// negotiatedAmount defaults to null, so status and payment type can change without a
    /// negotiated price.
    /// </summary>
    Task UpdatePremiseStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status, decimal? negotiatedAmount = null);
    
    /// <summary>
    /// Nullable result: a premise may have no reference price, and callers must handle null.
    /// </summary>
    Task<decimal?> GetReferencePriceAsync(Guid premiseId);
    
    // Schedule Premise methods
    Task<List<SchedulePremiseDto>> GetSchedulePremiseListAsync(Guid premiseId);
    /// <summary>
    /// Creation requires a project id, while the update below accepts a null one.
    /// </summary>
    Task<SchedulePremiseDto> CreateSchedulePremiseAsync(SchedulePremiseDto input, Guid projectId);
    Task<SchedulePremiseDto> UpdateSchedulePremiseAsync(SchedulePremiseDto input, Guid? projectId);
    Task<bool> DeleteSchedulePremiseAsync(Guid schedulePremiseId);
    /// <summary>
    /// Takes the premise id, unlike DeleteSchedulePremiseAsync, which takes a schedule id; both
    /// return a bool.
    /// </summary>
    Task<bool> DeleteAllSchedulesByPremiseId(Guid id);
    Task<List<GetPremiseDto>> GetCancelledPremisesByClientIdAsync(Guid clientId);
    /// <summary>
    /// Takes the premise and the receiving client and returns no result.
    /// </summary>
    Task MoveAllPaymentsToAnotherClient(Guid premiseId, Guid clientId);
    
    Task<List<Files.File>> GetPicturesAsync(Guid premiseId);
    Task AddPictureInGalleryAsync(Guid premiseId, Files.File file);
    Task RemovePictureFromGalleryAsync(Guid premiseId, Guid fileId);

    /// <summary>
    /// Sets <see cref="Premise.ClientId"/> to <paramref name="clientId"/> only when the
    /// premise is currently X (free) or B (pre-booked). Never overrides an R/N/A/T state.
    /// The client id and its status change are recorded atomically in one save.
    /// </summary>
    Task AssignClientToPremiseIfNotAssignedAsync(Guid premiseId, Guid clientId);
}
