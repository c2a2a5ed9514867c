/*
 * Defines the parking service contract on top of ABP's async CRUD keyed by Guid. It adds bulk
 * creation, lookups by project, client or id, removals scoped to a client or a project, and
 * cancellation. It also covers status updates that carry a payment type, and a separate group of
 * schedule operations.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Enums;
using cytaVex.Projects.Parkings.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace cytaVex.Projects.Parkings
{
    public interface IParkingAppService : IAsyncCrudAppService<GetParkingDto, Guid, PagedParkingResultRequestDto, CreateParkingDto, EditParkingDto>
    {
        /// <summary>
        /// A single CreateParkingDto yields a list of results, so one request can produce several
        /// parkings.
        /// </summary>
        Task<List<GetParkingDto>> CreateParkingsAsync(CreateParkingDto createParking);
        Task<List<GetParkingDto>> GetAllParkingByProjectAsync(Guid projectId);
        /// <summary>
        /// This member is synchronous, unlike the others, so callers get no task to await.
        /// </summary>
        void RemoveRange(List<EditParkingDto> parkings);
        Task<List<GetParkingDto>> GetParkingByClientIdAsync(Guid clientId);
        Task<GetParkingDto> GetParkingByIdAsync(Guid Id);
        Task<bool> RemovedClientParkingByClientIdAsync(Guid clientId);
        Task<bool> RemovedParkingByProjectId(Guid projectId);
        Task<List<GetParkingDto>> GetParkingByProjectIdAsync(Guid projectId);
        Task<bool> CancelParkingAsync(GetParkingDto input);
        Task<List<GetParkingDto>> GetSolidParkingByProjectIdAsync(Guid projectId);
        Task UpdateParkingStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status);

        #region ScheduleParking
        Task<List<ScheduleParkingDto>> GetScheduleParkingListAsync(Guid premiseId);
        /// <summary>
        /// Creation takes the project id as a separate argument, while update and delete work from
        /// the schedule DTO or its id alone.
        /// </summary>
        Task<ScheduleParkingDto> CreateScheduleParkingAsync(ScheduleParkingDto input, Guid projectId);
        Task<ScheduleParkingDto> UpdateScheduleParkingAsync(ScheduleParkingDto input);
        Task<bool> DeleteScheduleParkingAsync(Guid scheduleParkingId);
        Task<bool> DeleteAllSchedulesByParkingId(Guid id);
        #endregion
    }
}
