/*
 * Floor service contract: CRUD with dedicated DTOs, plus batch floor creation from one
 * CreateFloorsDto and a synchronous bulk removal.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Projects.Blocs.Floors.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Projects.Blocs.Floors
{
    public interface IFloorAppService :
    IAsyncCrudAppService<GetFloorDto,
        Guid, PagedFloorResultRequestDto, CreateFloorDto, EditFloorDto>
    {
        /// <summary>
        /// One request yields a list of floor DTOs.
        /// </summary>
        Task<List<GetFloorDto>> CreateFloorsAsync(CreateFloorsDto createFloorsDto);
        void RemoveRange(List<EditFloorDto> floors);
    }
}
