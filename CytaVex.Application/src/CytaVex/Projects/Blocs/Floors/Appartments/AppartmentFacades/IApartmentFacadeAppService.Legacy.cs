/*
 * Apartment facade service contract: CRUD with separate get, paged-list, create and edit DTOs,
 * plus several ways to read all facades and a short-list add-or-update path.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades
{
    public interface IApartmentFacadeAppService :
        IAsyncCrudAppService<GetApartmentFacadeDto,
        Guid, PagedApartmentFacadeResultRequestDto, CreateApartmentFacadeDto, EditApartmentFacadeDto>
    {
        /// <summary>
        /// Synchronous, and returns the entity rather than a DTO.
        /// </summary>
        ApartmentFacade GetFirstOrDefault();
        List<GetApartmentFacadeDto> GetAllFacadesFromCache();
        Task<List<GetApartmentFacadeDto>> GetAllFacadesFromDB();
        /// <summary>
        /// Returns ApartmentFacade entities where GetAllFacadesFromDB returns
        /// GetApartmentFacadeDto.
        /// </summary>
        Task<List<ApartmentFacade>> GetAllFacadesFromDBOrignal();

        Task<List<GetAppartmentSettingShortDto>> GetAllFacadeShortListAsync();
        Task<bool> AddOrUpdateAsync(GetAppartmentSettingShortDto request);
    }
}
