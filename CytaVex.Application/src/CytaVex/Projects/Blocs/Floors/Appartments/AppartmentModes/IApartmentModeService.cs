/*
 * Apartment mode service contract: CRUD with dedicated DTOs, plus a batch create-or-update, a
 * synchronous lookup by apartment id and a synchronous removal by apartment id.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes
{
    public interface IApartmentModeService :
    IAsyncCrudAppService<GetApartmentModeDto,
        Guid, PagedApartmentModeResultRequestDto, CreateApartmentModeDto, EditApartmentModeDto>
    {
        /// <summary>
        /// Takes a whole list and reports one bool for the batch.
        /// </summary>
        Task<bool> CreateOrUpdateAsync(List<CreateApartmentModeDto> apartmentModeDtos);
        List<GetApartmentModeDto> GetAppartmentByAppartmentId(Guid appartmentId);
        bool RemoveExistingAppartmentMode(Guid appartmentId);
    }
}
