/*
 * Tag service contract: inherited async CRUD on TagDto keyed by Guid, plus a list read and create
 * and update overloads that carry a color with the name.
 */
using Abp.Application.Services;
using cytaVex.Clients.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Clients
{
    public interface ITagAppService :
    IAsyncCrudAppService<TagDto, Guid>
    {
        Task<List<TagDto>> GetAllTagDto();

        Task<TagDto> CreateAsync(string name, string color);

        Task<TagDto> UpdateAsync(Guid id, string currentName, string newName, string newColor);
    }
}
