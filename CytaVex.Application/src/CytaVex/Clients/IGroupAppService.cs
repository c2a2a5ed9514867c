/*
 * Declares group lookups, paging and deletion; create takes only a name, and update takes the id
 * with both the current and the new name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;

namespace CytaVex.Clients
{
    public interface IGroupAppService
    {
        Task<GroupDto> GetAsync(Guid id);
        Task<PagedResultDto<GroupDto>> GetAllAsync(PagedInputDto input);

   
        Task DeleteAsync(Guid id);
        Task<List<GroupDto>> GetAllGroupDto();
        Task< GroupDto> CreateAsync(string name);
        Task< GroupDto> UpdateAsync(Guid id, string currentName, string newName);
    }
}
