/*
 * Defines the apartment-type service contract on top of ABP's async CRUD keyed by Guid, adding
 * extra list reads and an upsert.
 */
using Abp.Application.Services;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes
{
    public interface IApartmentTypeAppService : IAsyncCrudAppService<GetApartmentTypeDto, Guid, PagedApartmentTypeResultRequestDto, CreateApartmentTypeDto, EditApartmentTypeDto>
    {
        ApartmentType GetFirstOrDefault();
        /// <summary>
        /// The cache read and the database read return the same DTO list type, so a caller can
        /// switch between them without remapping.
        /// </summary>
        List<GetApartmentTypeDto> GetAllTypesFromCache();
        Task<List<GetApartmentTypeDto>> GetAllTypesFromDB();
        Task<List<GetAppartmentSettingShortDto>> GetAllTypeShortListAsync();
        Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request);
    }
}
