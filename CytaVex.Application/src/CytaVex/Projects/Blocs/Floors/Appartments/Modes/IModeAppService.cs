/*
 * Declares the service contract for apartment mode settings: CRUD keyed by Guid, paged listing, a
 * full list and an add-or-update through the shared short settings DTO.
 */
using CytaVex.Enums;
using CytaVex.Domain;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Modes;

public interface IModeAppService
{
    Task<GetModeDto> GetAsync(Guid id);

    Task<PagedResultDto<GetModeDto>> GetAllAsync(PagedInputDto input);

    Task<GetModeDto> CreateAsync(CreateModeDto input);

    Task UpdateAsync(EditModeDto input);

    Task DeleteAsync(Guid id);

    Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request);

    Task<List<GetModeDto>> GetAllModesFromDB();

    Task<List<GetAppartmentSettingShortDto>> GetAlModeShortListAsync();
}
