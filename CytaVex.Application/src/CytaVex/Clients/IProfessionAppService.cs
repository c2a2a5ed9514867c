/*
 * Declares profession lookup by id, paged and full listing, and deletion; create takes only a
 * name, and update passes the id, the current name and the new name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;

namespace CytaVex.Clients
{
    public interface IProfessionAppService
    {
        Task<ProfessionDto> GetAsync(Guid id);
        Task<PagedResultDto<ProfessionDto>> GetAllAsync(PagedInputDto input);
	   Task DeleteAsync(Guid id);
        Task<List<ProfessionDto>> GetAllProfessionDto();
         Task< ProfessionDto> CreateAsync(string name);
          Task< ProfessionDto> UpdateAsync(Guid id, string currentName, string newName);
    }
}
