/*
 * Declares the parking service contract, with the same shape as the apartment and premise
 * services. It covers CRUD and paging, lookups by client and project, and cancellation. It also
 * has status changes, a reference price, payment schedules, payment transfer to another client and
 * a picture gallery. Schedule creation needs a project id, while schedule update accepts a null
 * one.
 */
using System.Collections.Generic;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects.Parkings.Dtos;

namespace CytaVex.Projects.Parkings;

public interface IParkingAppService
{
    Task<GetParkingDto> GetAsync(Guid id);

    Task<PagedResultDto<GetParkingDto>> GetAllAsync(PagedInputDto input);

    Task<GetParkingDto> CreateAsync(CreateParkingDto input);

    Task UpdateAsync(EditParkingDto input);

    Task DeleteAsync(Guid id);
    
    /// <summary>
    /// The only synchronous member; it takes edit DTOs rather than ids.
    /// </summary>
    void RemoveRange(List<EditParkingDto> parkings);
    
    Task<List<GetParkingDto>> GetParkingByClientIdAsync(Guid clientId);

    Task<GetParkingDto> GetParkingByIdAsync(Guid Id);

    Task<bool> RemovedClientParkingByClientIdAsync(Guid clientId);
    
    Task<bool> RemovedParkingByProjectId(Guid projectId);

    Task<List<GetParkingDto>> GetParkingByProjectIdAsync(Guid projectId);

    Task<List<GetParkingDto>> GetParkingsByProjectWithClientAttachedOrUnAttachedAsync(Guid projectId, Guid clientId);

    /// <summary>
    /// Takes the whole parking DTO and reports the outcome as a bool.
    /// </summary>
    Task<bool> CancelParkingAsync(GetParkingDto input);
    
    Task<List<GetParkingDto>> GetSolidParkingByProjectIdAsync(Guid projectId);

    /// <summary>
    /// negotiatedAmount is optional and defaults to null.
    /// </summary>
    Task UpdateParkingStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status, decimal? negotiatedAmount = null);
    /// <summary>
    /// The result is nullable, so callers must handle a parking with no reference price.
    /// </summary>
    Task<decimal?> GetReferencePriceAsync(Guid parkingId);
    
    // Schedule Parking methods
    Task<List<ScheduleParkingDto>> GetScheduleParkingListAsync(Guid premiseId);
    Task<ScheduleParkingDto> CreateScheduleParkingAsync(ScheduleParkingDto input, Guid projectId);
    Task<ScheduleParkingDto> UpdateScheduleParkingAsync(ScheduleParkingDto input, Guid? projectId);
    Task<bool> DeleteScheduleParkingAsync(Guid scheduleParkingId);
    /// <summary>
    /// Takes the parking id and returns a bool, unlike DeleteScheduleParkingAsync, which takes a
    /// schedule id.
    /// </summary>
    Task<bool> DeleteAllSchedulesByParkingId(Guid id);
    Task<List<GetParkingDto>> GetCancelledParkingsByClientIdAsync(Guid clientId);
    /// <summary>
    /// Takes the parking and the receiving client and returns no result.
    /// </summary>
    Task MoveAllPaymentsToAnotherClient(Guid parkingId, Guid clientId);
    
    Task<List<Files.File>> GetPicturesAsync(Guid parkingId);
    Task AddPictureInGalleryAsync(Guid parkingId, Files.File file);
    Task RemovePictureFromGalleryAsync(Guid parkingId, Guid fileId);

    /// <summary>
    /// Sets <see cref="Parking.ClientId"/> to <paramref name="clientId"/> only when the
    /// parking is currently X (free) or B (pre-booked). Never overrides an R/N/A/T state.
    /// The client id and its status change are recorded atomically in one save.
    /// </summary>
    Task AssignClientToParkingIfNotAssignedAsync(Guid parkingId, Guid clientId);
}
