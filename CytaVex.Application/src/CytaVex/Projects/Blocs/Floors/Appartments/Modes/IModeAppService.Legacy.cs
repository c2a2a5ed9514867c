/*
 * Defines the apartment-mode service contract on top of ABP's async CRUD keyed by Guid, with a
 * database list read and a short-list read and upsert that share GetAppartmentSettingShortDto with
 * the apartment-type service.
 */
using Abp.Application.Services;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace cytaVex.Projects.Blocs.Floors.Appartments.Modes
{
    public interface IModeAppService : IAsyncCrudAppService<GetModeDto, Guid, PagedModeResultRequestDto, CreateModeDto, EditModeDto>
    {
        Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request);
        Task<List<GetModeDto>> GetAllModesFromDB();
        Task<List<GetAppartmentSettingShortDto>> GetAlModeShortListAsync();
    }
}
