/*
 * Provides create, read, update, delete and paging for Mode through ABP's AsyncCrudAppService,
 * using the Mode DTOs above. It adds three methods. Two project modes straight to DTOs inside the
 * query without change tracking. The third builds a Mode from a settings DTO and inserts or
 * updates it, saving the unit of work before it returns.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;
using cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.Enums;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Modes
{
    public class ModeAppService : AsyncCrudAppService<Mode, GetModeDto, Guid, PagedModeResultRequestDto, CreateModeDto, EditModeDto>, IModeAppService
    {
        public ModeAppService(IRepository<Mode, Guid> repository) : base(repository)
        {
        }



        public async Task<List<GetAppartmentSettingShortDto>> GetAlModeShortListAsync()
        {
            // The Select is translated into the query, so only these columns are read. Every row
            // is tagged as EnumAppartmentSetting.Mode.
            var list = Repository.GetAll().AsNoTracking().Select(s => new GetAppartmentSettingShortDto()
            {
                Id = s.Id,
                Name = s.Name,
                Description = s.Description,
                CreationTime = s.CreationTime,
                Type = EnumAppartmentSetting.Mode
            }).ToListAsync();
            return await list;
        }


        public async Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request)
        {
            // A null request Id becomes Guid.Empty. ABP treats a default Guid as a new entity and
            // inserts it, while a non-empty Id updates the matching row.
            var mode = new Mode()
            {
                Id = request.Id ?? Guid.Empty,
                Name = request.Name,
                Description = request.Description,

            };
            Repository.InsertOrUpdateAndGetId(mode);
            // Writes the change before returning. The result is true whenever this line completes,
            // and failures surface as exceptions.
            CurrentUnitOfWork.SaveChanges();
            return true;
        }

        public async Task<List<GetModeDto>> GetAllModesFromDB()
        {
            // Same untracked projection as the short list, but into GetModeDto without the Type
            // tag.
            var list = Repository.GetAll().AsNoTracking().Select(s => new GetModeDto
            {
                Id = s.Id,
                Name = s.Name,
                Description = s.Description,
                CreationTime = s.CreationTime
            }).ToListAsync();
            return await list;
        }
    }
}
