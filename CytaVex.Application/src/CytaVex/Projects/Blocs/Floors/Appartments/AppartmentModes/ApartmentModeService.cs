/*
 * Links apartments to modes through ApartmentMode rows, on top of ABP's generic CRUD service. The
 * lookup reads untracked rows for one apartment and maps them to DTOs. CreateOrUpdateAsync adds a
 * link only when that apartment and mode pair is not stored yet. RemoveExistingAppartmentMode
 * deletes every link of one apartment. Calling removal and then creation therefore replaces an
 * apartment's set of modes.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.BaseAppartment.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes
{
    public class ApartmentModeService : AsyncCrudAppService<ApartmentMode, Dtos.GetApartmentModeDto, Guid, Dtos.PagedApartmentModeResultRequestDto, Dtos.CreateApartmentModeDto, Dtos.EditApartmentModeDto>, IApartmentModeService
    {
        public ApartmentModeService(IRepository<ApartmentMode, Guid> repository)
            : base(repository)
        {
        }

        public List<Dtos.GetApartmentModeDto> GetAppartmentByAppartmentId(Guid appartmentId)
        {
            // The rows are read untracked because the list goes straight to the mapper and nothing
            // is saved back; an unknown id gives an empty list.
            var appartmentTypes = Repository.GetAll().AsNoTracking().Where(s => s.ApartmentId == appartmentId).ToList();
            return ObjectMapper.Map<List<Dtos.GetApartmentModeDto>>(appartmentTypes);
        }

        public async Task<bool> CreateOrUpdateAsync(List<Dtos.CreateApartmentModeDto> apartmentModeDtos)
        {
            foreach (var apartmentModeDto in apartmentModeDtos)
            {
                // The per-item lookup keeps stored pairs unique and leaves an existing pair as is;
                // the inserts are only saved when the unit of work saves.
                var existingEntity = await Repository.FirstOrDefaultAsync(s => s.ApartmentId == apartmentModeDto.AppartmentId && s.ModeId == apartmentModeDto.ModeId);
                if (existingEntity == null)
                {
                    Repository.Insert(new ApartmentMode
                    {
                        Id = Guid.NewGuid(),
                        ApartmentId = apartmentModeDto.AppartmentId,
                        ModeId = apartmentModeDto.ModeId,
                    });
                }
            }
            return true;
        }

        public bool RemoveExistingAppartmentMode(Guid appartmentId)
        {
            foreach (ApartmentMode apartmentMode in Repository.GetAll().AsNoTracking().Where(s => s.ApartmentId == appartmentId).ToList())
            {
                // HardDelete removes each row physically by its id, one call per row, bypassing
                // soft delete.
                Repository.HardDelete(s => s.Id == apartmentMode.Id);
            }
            return true;
        }
    }
}
