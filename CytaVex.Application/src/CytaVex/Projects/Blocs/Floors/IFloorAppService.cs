/*
 * Floor records: fetch one by id or a page, create, update, delete by id, and a synchronous
 * RemoveRange that takes edit DTOs.
 */
using CytaVex.Domain;
using CytaVex.Projects.Blocs.Floors.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Projects.Blocs.Floors;

public interface IFloorAppService
{
    Task<GetFloorDto> GetAsync(Guid id);
    Task<PagedResultDto<GetFloorDto>> GetAllAsync(PagedInputDto input);
    Task<GetFloorDto> CreateAsync(CreateFloorDto input);
    Task UpdateAsync(EditFloorDto input);
    Task DeleteAsync(Guid id);
    void RemoveRange(List<EditFloorDto> floors);
}
