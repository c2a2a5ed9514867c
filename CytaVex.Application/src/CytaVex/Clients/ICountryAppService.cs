/*
 * Country service contract: inherited async CRUD on CountryDto keyed by Guid, plus a whole-list
 * read and a lookup by id.
 */
using Abp.Application.Services;
using cytaVex.Clients.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Clients
{
    public interface ICountryAppService :
    IAsyncCrudAppService<CountryDto, Guid>
    {
        Task<List<CountryDto>> GetAllCountiersAsync();
        
        Task<CountryDto> GetCountry(Guid id);
    }
}
