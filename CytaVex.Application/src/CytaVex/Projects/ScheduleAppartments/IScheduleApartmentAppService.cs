using CytaVex.Domain;
using CytaVex.Projects.ScheduleAppartments.Dtos;

namespace CytaVex.Projects.ScheduleAppartments;

/// <summary>
/// Contract for apartment payment schedules: CRUD, move between apartments and transfer to another
/// client.
/// </summary>
public interface IScheduleApartmentAppService
{
    Task<ScheduleApartmentDto> GetAsync(Guid id);

    Task<PagedResultDto<ScheduleApartmentDto>> GetAllAsync(PagedInputDto input);

    Task<ScheduleApartmentDto> CreateAsync(ScheduleApartmentDto input);

    Task UpdateAsync(ScheduleApartmentDto input);

    Task DeleteAsync(Guid id);
    
    /// <summary>
    /// Creates or updates in one call; the project id may be null.
    /// </summary>
    Task<bool> CreateOrUpdateScheduleAppartmentAsync(ScheduleApartmentDto input, Guid? projectId);
    
    /// <summary>
    /// return List of ScheduleApartmentDto by Appartment Id
    /// </summary>
    /// <param name="appartmentId"></param>
    /// <returns>List of <see cref="ScheduleApartmentDto"/></returns>
    Task<List<ScheduleApartmentDto>> GetScheduleApartmentListByApartmentIdAsync(Guid appartmentId);

    /// <summary>
    /// Unlike DeleteAsync, the name marks a hard delete of one schedule amount.
    /// </summary>
    Task<bool> HardDeleteScheduleAmountById(Guid Id);

    /// <summary>
    /// Refreshes the latest-status flag across one apartment's schedules.
    /// </summary>
    Task<bool> UpdateIsLatestStatusByAppartmentID(Guid appartmentId);
    
    /// <summary>
    /// Gets schedule apartment entities by date for dashboard.
    /// </summary>
    /// <param name="date">The date to filter by (DateDue date)</param>
    /// <returns>List of ScheduleApartment entities</returns>
    Task<List<ScheduleApartment>> GetScheduleApartmentsByDateAsync(DateTime date);
    
    /// <summary>
    /// Removes every schedule of the apartment; the boolean reports the outcome.
    /// </summary>
    Task<bool> DeleteAllSchedulesByApartmentId(Guid id);

    /// <summary>
    /// Moves the schedules from the source apartment onto the target apartment.
    /// </summary>
    Task MoveAllScheduleApartmentsToAnotherApartment(Guid sourceApartmentId, Guid targetApartmentId);
    
    Task MoveAllPaymentsToAnotherClient(Guid apartmentId, Guid clientId);
}
