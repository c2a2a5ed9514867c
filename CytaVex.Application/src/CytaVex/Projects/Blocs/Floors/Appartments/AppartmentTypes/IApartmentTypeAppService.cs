/*
 * Declares the service contract for apartment type settings: CRUD keyed by Guid, paged listing,
 * list reads and an add-or-update.
 */
using CytaVex.Enums;
using CytaVex.Domain;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;

public interface IApartmentTypeAppService
{
    Task<GetApartmentTypeDto> GetAsync(Guid id);

    Task<PagedResultDto<GetApartmentTypeDto>> GetAllAsync(PagedInputDto input);

    Task<GetApartmentTypeDto> CreateAsync(CreateApartmentTypeDto input);

    Task UpdateAsync(EditApartmentTypeDto input);

    Task DeleteAsync(Guid id);

    ApartmentType GetFirstOrDefault();

    List<GetApartmentTypeDto> GetAllTypesFromCache();

    Task<List<GetApartmentTypeDto>> GetAllTypesFromDB();

    /// <summary>
    /// The short DTO comes from the facade namespace, so types, facades and modes share one shape
    /// for short lists and add-or-update.
    /// </summary>
    Task<List<GetAppartmentSettingShortDto>> GetAllTypeShortListAsync();

    Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request);
}
