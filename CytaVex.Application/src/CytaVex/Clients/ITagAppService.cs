/*
 * Declares tag lookup, listing and deletion; a tag also has a color, so create takes a name and a
 * color, and update takes a new color along with the names.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;

namespace CytaVex.Clients
{
    public interface ITagAppService
    {
        Task<TagDto> GetAsync(Guid id);
        Task<PagedResultDto<TagDto>> GetAllAsync(PagedInputDto input);

          Task DeleteAsync(Guid id);
        Task<List<TagDto>> GetAllTagDto();
       
        Task<TagDto> CreateAsync(string name,string color);
           Task<TagDto> UpdateAsync(Guid id, string currentName, string newName, string newColor);
    }
}
