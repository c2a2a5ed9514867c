/*
 * Schedule apartment service contract: CRUD over one ScheduleApartmentDto, plus create-or-update
 * with an optional project id, per-apartment reads and deletes, and a date-based read of entities.
 */
using Abp.Application.Services;
using Abp.Notifications;
using cytaVex.Clients.Dtos;
using cytaVex.Projects.ScheduleAppartments.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Projects.ScheduleAppartments
{
    /// <summary>
    /// ABP's three-argument form uses ScheduleApartmentDto for both create and update input, and
    /// PagedClientResultRequestDto for the list query.
    /// </summary>
    public interface IScheduleApartmentAppService :
    IAsyncCrudAppService<ScheduleApartmentDto,
        Guid, PagedClientResultRequestDto>
    {
        Task<bool> CreateOrUpdateScheduleAppartmentAsync(ScheduleApartmentDto input, Guid? projectId);
        Task<List<ScheduleApartmentDto>> GetScheduleApartmentListByApartmentIdAsync(Guid appartmentId);
        Task<bool> HardDeleteScheduleAmountById(Guid Id);
        Task<bool> UpdateIsLatestStatusByAppartmentID(Guid appartmentId);
        Task<List<ScheduleApartment>> GetScheduleApartmentsByDateAsync(DateTime date);
        Task<bool> DeleteAllSchedulesByApartmentId(Guid id);
    }
}
