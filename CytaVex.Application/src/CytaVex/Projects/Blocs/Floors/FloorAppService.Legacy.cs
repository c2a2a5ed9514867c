/*
 * Serves floors through the ABP CRUD service and adds bulk creation and removal. CreateFloorsAsync
 * inserts numbered floors for one bloc and returns each one mapped to a read DTO. RemoveRange maps
 * edit DTOs back into entities and removes them.
 */
using Abp.Authorization;
using Abp.Application.Services;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Projects.Blocs.Floors.Dtos;
using cytaVex.Authorization;
using System;
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using Abp.EntityFrameworkCore.Repositories;

namespace cytaVex.Projects.Blocs.Floors;

public class FloorAppService : AsyncCrudAppService<Floor, GetFloorDto, Guid, PagedFloorResultRequestDto, CreateFloorDto,EditFloorDto>, IFloorAppService
{
    public FloorAppService(IRepository<Floor, Guid> repository) : base(repository)
    {

    }

    public async Task<List<GetFloorDto>> CreateFloorsAsync(CreateFloorsDto createFloorsDto)
    {

        List<GetFloorDto> getFloorDtos = new();
        // Numbering starts at 1, so FloorsCount 3 inserts "Floor 1", "Floor 2" and "Floor 3". Zero
        // or a negative count inserts nothing and returns an empty list.
        var premiseIndex = 1;
        while (premiseIndex <= createFloorsDto.FloorsCount)
        {
            var floor = await Repository.InsertAsync(new Floor()
            {
                Name = "Floor " + premiseIndex,
                BlocId = createFloorsDto.BlocId
            });
            getFloorDtos.Add(ObjectMapper.Map<GetFloorDto>(floor));
            premiseIndex ++;
        }
        return getFloorDtos;
        

    }

    public void RemoveRange (List<EditFloorDto> floors)
    {
        // An empty list skips both the mapping and the repository call.
        if(floors.Count>0)
        Repository.RemoveRange(ObjectMapper.Map<List<Floor>>(floors));

    }
}
