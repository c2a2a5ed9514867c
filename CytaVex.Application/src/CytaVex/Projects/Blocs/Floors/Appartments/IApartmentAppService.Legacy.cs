/*
 * Apartment service contract: CRUD with dedicated DTOs, client- and project-scoped reads, bulk
 * removals by client or project, cancellation, and a status update that takes the client and
 * payment type.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Projects.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Projects.Blocs.Floors.Appartments
{
    public interface IApartmentAppService :
    IAsyncCrudAppService<GetApartmentDto,
        Guid, PagedApartmentResultRequestDto, CreateApartmentDto, EditApartmentDto>
    {
        Task<List<GetApartmentDto>> GetClientApartmentsAsync(Guid ClientId);

        Task<List<GetApartmentDto>> GetClientApartmentsByProjectIdAsync(Guid ClientId);
        /// <summary>
        /// Synchronous and returns nothing, unlike the async bool-returning removals below.
        /// </summary>
        void RemoveRange(List<EditApartmentDto> appartments);
        Task<GetApartmentDto> GetAppartmentByIdAsync(Guid Id);
        Task<bool> RemovedClientApartmentsByClientIdAsync(Guid clientId);
        Task<bool> RemovedApartmentsByProjectId(Guid projectId);
        Task<List<ClientApartmentDto>> GetClientsApartmentByProjectIdAsync(Guid projectId);
        Task<bool> CancelApartmentAsync(GetApartmentDto appartment);
        /// <summary>
        /// Returns Apartment entities, not DTOs, unlike the other project-scoped reads.
        /// </summary>
        Task<List<Apartment>> GetApartmentByProjectIdAsync(Guid projectId);
        Task UpdateApartmentStatusAsync(Guid id, Guid ClientId, Enums.PaymentType selectedPaymentType, Status status);
    }
}
