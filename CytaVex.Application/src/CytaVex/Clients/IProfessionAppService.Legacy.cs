    /*
     * Profession service contract with the same shape as the group one: inherited async CRUD on
     * ProfessionDto, a list read, and name-based create and update overloads.
     */
    using Abp.Application.Services;
using cytaVex.Clients.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Clients;

    public interface IProfessionAppService : IAsyncCrudAppService<ProfessionDto, Guid>
    {
        Task<List<ProfessionDto>> GetAllProfessionDto();

        Task<ProfessionDto> CreateAsync(string name);

        Task<ProfessionDto> UpdateAsync(Guid id, string currentName, string newName);
    }
