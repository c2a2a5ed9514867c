/*
 * Serves apartment facade records: standard CRUD from AsyncCrudAppService, a cached full list,
 * short-list projections and an insert-or-update path. The cached list lives in the "Projects"
 * cache under a fixed key. The first miss fills it by running the database query synchronously,
 * and later calls return the stored list until the entry leaves the cache. AddOrUpdateAsync writes
 * through the repository without touching that cache entry.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;
using Abp.Runtime.Caching;
using cytaVex.Enums;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades
{
    public class ApartmentFacadeAppService : AsyncCrudAppService<ApartmentFacade, GetApartmentFacadeDto, Guid, PagedApartmentFacadeResultRequestDto, CreateApartmentFacadeDto, EditApartmentFacadeDto>
        , IApartmentFacadeAppService
    {
        private readonly ICacheManager _cacheManager;

        public ApartmentFacadeAppService(IRepository<ApartmentFacade, Guid> repository, ICacheManager cacheManager)
            : base(repository)
        {
            _cacheManager = cacheManager;
        }

        #region Cache

        public List<GetApartmentFacadeDto> GetAllFacadesFromCache()
        {
            var cachekey = "AllAppartmentFacades";
            var cache = _cacheManager.GetCache("Projects");

            // The cache factory is synchronous, so the async query is blocked on until it
            // completes; the as cast yields null if the stored value is some other type.
            var lst = cache.Get(cachekey, r => { return GetAllFacadesFromDB().GetAwaiter().GetResult(); }) as
                List<GetApartmentFacadeDto>;

            return lst;
        }

        public async Task<List<GetApartmentFacadeDto>> GetAllFacadesFromDB()
        {
            // Projected in the query, so only these four columns are read.
            return await Repository.GetAll()
               .AsNoTracking()
               .Select(s => new GetApartmentFacadeDto
               {
                   Id = s.Id,
                   Name = s.Name,
                   Description = s.Description,
                   CreationTime = s.CreationTime
               })
               .ToListAsync();
        }
        #endregion

        #region OldMethod

        /// <summary>
        /// Same fields as the full list, with each item tagged as Facade in Type.
        /// </summary>
        public async Task<List<GetAppartmentSettingShortDto>> GetAllFacadeShortListAsync()
        {
            return await Repository.GetAll()
                .AsNoTracking()
                .Select(s => new GetAppartmentSettingShortDto
                {
                    Id = s.Id,
                    Name = s.Name,
                    Description = s.Description,
                    CreationTime = s.CreationTime,
                    Type = EnumAppartmentSetting.Facade
                })
                .ToListAsync();
        }

        public async Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request)
        {

            // A null Id becomes Guid.Empty, which ABP treats as a new entity, so a missing id
            // inserts and a present id updates that row.
            var newItem = new ApartmentFacade
            {
                Id = request.Id ?? Guid.Empty,
                Name = request.Name,
                Description = request.Description
            };

            Repository.InsertOrUpdateAndGetId(newItem);
            // Saves at once so the write reaches the database before true is returned; failures
            // surface as exceptions, not false.
            await CurrentUnitOfWork.SaveChangesAsync();

            return true;
        }

        #endregion
        /// <summary>
        /// Returns full untracked entities rather than DTOs.
        /// </summary>
        public async Task<List<ApartmentFacade>> GetAllFacadesFromDBOrignal()
        {
            return await Repository.GetAll().
                AsNoTracking()
                .AsQueryable()
                .ToListAsync();
        }
        /// <summary>
        /// First row in store order with no sorting, or null when the table is empty.
        /// </summary>
        public ApartmentFacade GetFirstOrDefault() => Repository.GetAll().FirstOrDefault();
    }
}
