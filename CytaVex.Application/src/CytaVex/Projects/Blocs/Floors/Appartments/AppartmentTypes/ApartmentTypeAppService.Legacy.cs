/*
 * Serves apartment types through ABP's generic CRUD, plus lists projected straight from the query,
 * a cached full list and a single insert-or-update entry point. GetAllTypesFromCache fills a
 * "Projects" cache entry from GetAllTypesFromDB on first use and returns the stored list
 * afterwards, so later table changes appear only once that entry is gone. AddOrUpdateAsync saves
 * at once through the current unit of work.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.BaseAppartment.Dtos;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using System;
using Abp.Runtime.Caching;
using System.Transactions;
using System.Linq;


namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes
{
    public class ApartmentTypeAppService : AsyncCrudAppService<ApartmentType, GetApartmentTypeDto, Guid, PagedApartmentTypeResultRequestDto, CreateApartmentTypeDto, EditApartmentTypeDto>, IApartmentTypeAppService
    {
        private readonly ICacheManager _cacheManager;

        public ApartmentTypeAppService(IRepository<ApartmentType, Guid> repository, ICacheManager cacheManager)
            : base(repository)
        {
            _cacheManager = cacheManager;
        }

        public List<GetApartmentTypeDto> GetAllTypesFromCache()
        {
            var apartmentTypesCached = _cacheManager.GetCache("Projects")
                .Get("AllAppartmentTypes", key => GetAllTypesFromDB().GetAwaiter().GetResult());
            // If the stored object is not this list type, the as cast gives null instead of
            // throwing.
            return apartmentTypesCached as List<GetApartmentTypeDto>;
        }

        public async Task<List<GetApartmentTypeDto>> GetAllTypesFromDB()
        {
            return await Repository.GetAll()
                    .AsNoTracking()
                    .Select(s => new GetApartmentTypeDto
                    {
                        Id = s.Id,
                        Name = s.Name,
                        Description = s.Description,
                        CreationTime = s.CreationTime,
                    })
                    .ToListAsync();
        }

        public async Task<List<AppartmentFacades.Dtos.GetAppartmentSettingShortDto>> GetAllTypeShortListAsync()
        {
            return await Repository.GetAll()
                       .AsNoTracking()
                       .Select(s => new AppartmentFacades.Dtos.GetAppartmentSettingShortDto
                       {
                           Id = s.Id,
                           Name = s.Name,
                           Description = s.Description,
                           CreationTime = s.CreationTime,
                           Type = Enums.EnumAppartmentSetting.AppartmentType,
                       })
                       .ToListAsync();
        }


        public async Task<bool> AddOrUpdateAsync(AppartmentFacades.Dtos.GetAppartmentSettingShortDto request)
        {
            ApartmentType apartmentType = new ApartmentType
            {
                Name = request.Name,
                Description = request.Description,
                Id = request.Id ?? Guid.Empty
            };
            Repository.InsertOrUpdateAndGetId(apartmentType);
            // Saving here makes the row exist when the method returns.
            CurrentUnitOfWork.SaveChanges();
            return true;
        }


        public ApartmentType GetFirstOrDefault()
        {
            // A tracked query with no ordering: it gives null on an empty table, and no particular
            // row otherwise.
            return Repository.GetAll().FirstOrDefault();
        }

        public override async Task<GetApartmentTypeDto> CreateAsync(CreateApartmentTypeDto input)
        {
            // Delegates to the base create, which maps the DTO and inserts it.
            return await base.CreateAsync(input);
        }
    }
}
