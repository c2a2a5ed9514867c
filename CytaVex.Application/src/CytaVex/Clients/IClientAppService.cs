/*
 * Declares the client contract. It covers lookup by id, paging, search and create, update and
 * delete over GetClientDto. It also has paired calls that add or remove an apartment, a local or a
 * parking in a client's cancelled set, and it lists a client's cashiers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Authorization;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;

namespace CytaVex.Clients
{
    public interface IClientAppService
    {
        Task<GetClientDto> GetAsync(Guid id);
        Task<PagedResultDto<GetClientDto>> GetAllAsync(PagedClientResultRequestDto input);
        /// <summary>
        /// Create, update and delete each carry a RequiresPermission attribute with its own
        /// permission string; no other member here carries one.
        /// </summary>
        [RequiresPermission("Permissions.Clients.Clients.Create")]
        Task<GetClientDto> CreateAsync(CreateClientDto input);
        [RequiresPermission("Permissions.Clients.Clients.Update")]
        Task UpdateAsync(EditClientDto input);
        [RequiresPermission("Permissions.Clients.Clients.Delete")]
        Task DeleteAsync(Guid id);
        Task<List<GetClientDto>> GetClientsAsync();
        Task<GetClientDto> GetClientByIdAsync(Guid id);
        Task<List<GetClientDto>> GetAllClientsWithNoIncludeAsync();
        Task<List<SelectItemDto>> GetShortClientsListAsync();
        Task<int> GetClientsCountAsync();
        /// <summary>
        /// An overload of the count that takes a creation cutoff date.
        /// </summary>
        Task<int> GetClientsCountAsync(DateTime createdBefore);
        /// <summary>
        /// maxCount defaults to 10 when the caller leaves it out.
        /// </summary>
        Task<List<GetClientDto>> GetClientsBySearchAsync(string searchText, int maxCount = 10);
        Task<List<GetClientDto>> GetClientsBySearchAndProjectAsync(string searchText, Guid? projectId, int maxCount = 10);
        Task<GetClientDto> GetClientByIdWithDetailsIncludedAsync(Guid id);
        /// <summary>
        /// Each add call has a matching remove call that takes the same client id and unit id.
        /// </summary>
        Task AddApartmentToCancelledAsync(Guid clientId, Guid apartmentId);
        Task RemoveApartmentFromCancelledAsync(Guid clientId, Guid apartmentId);
        Task AddLocalToCancelledAsync(Guid clientId, Guid localId);
        Task RemoveLocalFromCancelledAsync(Guid clientId, Guid localId);
        Task AddParkingToCancelledAsync(Guid clientId, Guid parkingId);
        Task RemoveParkingFromCancelledAsync(Guid clientId, Guid parkingId);
        /// <summary>
        /// Returns a tuple: whether the client can be deleted, and a message to show the user.
        /// </summary>
        Task<(bool CanDelete, string DisplayMessage)> CheckIfClientCanBeDeleted(Guid id);
        Task<List<GetCashierDto>> GetCashiersByClientIdAsync(Guid clientId);
    }
}
