/*
 * Serves countries through the generic CRUD base, plus two read methods that map Country entities
 * to CountryDto with only Id and Name.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using cytaVex.Clients.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq.Dynamic.Core;
using System.Linq;
using AutoMapper.Internal.Mappers;

namespace cytaVex.Clients
{
    public class CountryAppService : AsyncCrudAppService<Country, CountryDto, Guid>, ICountryAppService
    {
        /// <summary>
        /// Static, so one list is shared by every instance and kept for the life of the process
        /// once filled.
        /// </summary>
        private static List<CountryDto> _cachedCountries;
        public CountryAppService(IRepository<Country, Guid> repository) : base(repository)
        {
        }

        public async Task<List<CountryDto>> GetAllCountiersAsync()
        {
            // After the first load, the same list object is returned without querying the database
            // again.
            if (_cachedCountries != null)
                return _cachedCountries;

           _cachedCountries= await Repository.GetAll().AsNoTracking().Select(s => new CountryDto
            {
                Id = s.Id,
                Name = s.Name
            }).ToListAsync();

            return _cachedCountries;
        }

        public async Task<CountryDto> GetCountry(Guid id)
        {
            var entity = await Repository.GetAsync(id);
            if (entity == null)
                return null;
            var csl = new CountryDto
            {
                Id = entity.Id,
                Name = entity.Name
            };
            return csl;
        }
    }
}
