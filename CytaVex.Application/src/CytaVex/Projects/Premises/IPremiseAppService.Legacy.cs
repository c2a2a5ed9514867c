/*
 * Defines the premise service contract on top of ABP's async CRUD keyed by Guid and follows the
 * parking contract. It covers bulk creation from a CreatePremisesDto, reads by project or client,
 * removals scoped to a client or a project, cancellation, status updates and schedule operations.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Enums;
using cytaVex.Projects.Premises.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace cytaVex.Projects.Premises
{
    public interface IPremiseAppService : IAsyncCrudAppService<GetPremiseDto, Guid, PagedPremiseResultRequestDto, CreatePremiseDto, EditPremiseDto>
    {
        Task<bool> CancelLocalAsync(GetPremiseDto input);
        Task<List<GetPremiseDto>> CreatePremisesAsync(CreatePremisesDto createPremisesDto);
        Task<List<GetPremiseDto>> GetLocalByProjectId(Guid projectId);
        Task<List<GetPremiseDto>> GetPremisesByClient(Guid clientId);
        Task<List<GetPremiseDto>> GetSolidPremisesByClient(Guid projectId);
        Task<bool> RemovedClientLocalByClientIdAsync(Guid clientId);
        Task<bool> RemovedLocalByProjectId(Guid projectId);
        void RemoveRange(List<EditPremiseDto> premises);
        /// <summary>
        /// Client, payment type and status are passed together, so one call sets all three for the
        /// premise with the given id.
        /// </summary>
        Task UpdatePremiseStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status);

        #region SchedulePremise
        Task<List<SchedulePremiseDto>> GetSchedulePremiseListAsync(Guid premiseId);
        /// <summary>
        /// As with parking schedules, creation takes the project id as its own argument next to the
        /// schedule DTO.
        /// </summary>
        Task<SchedulePremiseDto> CreateSchedulePremiseAsync(SchedulePremiseDto input, Guid projectId);
        Task<SchedulePremiseDto> UpdateSchedulePremiseAsync(SchedulePremiseDto input);
        Task<bool> DeleteSchedulePremiseAsync(Guid schedulePremiseId);

        /// <summary>
        /// Removes all schedules of one premise by that premise's id, unlike
        /// DeleteSchedulePremiseAsync, which targets a single schedule by its own id.
        /// </summary>
        Task<bool> DeleteAllSchedulesByPremiseId(Guid id);
        #endregion
    }
}
