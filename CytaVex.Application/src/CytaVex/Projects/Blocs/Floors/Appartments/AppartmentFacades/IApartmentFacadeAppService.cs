/*
 * Declares the service contract for apartment facade settings. It covers CRUD keyed by Guid and
 * paged listing. It also has list reads and an add-or-update that takes the short settings DTO.
 */
using CytaVex.Enums;
using CytaVex.Domain;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;

public interface IApartmentFacadeAppService
{
    Task<GetApartmentFacadeDto> GetAsync(Guid id);

    Task<PagedResultDto<GetApartmentFacadeDto>> GetAllAsync(PagedInputDto input);

    Task<GetApartmentFacadeDto> CreateAsync(CreateApartmentFacadeDto input);

    Task UpdateAsync(EditApartmentFacadeDto input);

    Task DeleteAsync(Guid id);

    /// <summary>
    /// Returns the domain entity rather than a DTO, and is synchronous, unlike the other reads.
    /// </summary>
    ApartmentFacade GetFirstOrDefault();

    List<GetApartmentFacadeDto> GetAllFacadesFromCache();

    Task<List<GetApartmentFacadeDto>> GetAllFacadesFromDB();

    Task<List<GetAppartmentSettingShortDto>> GetAllFacadeShortListAsync();

    Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request);
}
