/*
 * Manages Tag records through the framework's generic CRUD service over a Guid-keyed repository,
 * adding a full DTO listing, creation and update. Create and update both read every stored name
 * into memory and reject a name that matches one ignoring case, before writing the entity and
 * mapping the result to a TagDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Domain.Repositories;
using cytaVex.Clients.Dtos;
using cytaVex.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace cytaVex.Clients
{
    public class TagAppService : AsyncCrudAppService<Tag, TagDto, Guid>, ITagAppService
    {

        public TagAppService(IRepository<Tag, Guid> repository) : base(repository)
        {

        }

        public async Task<List<TagDto>> GetAllTagDto()
        {
            // Reads untracked, since these entities are only mapped to DTOs and never saved back.
            var tags = await Repository.GetAll()
                .AsNoTracking()
                .ToListAsync();

            return ObjectMapper.Map<List<TagDto>>(tags);
        }

        public async Task<TagDto> CreateAsync(string name, string color)
        {


// The comparison runs in memory after loading all names, so with "Blue" stored, creating "BLUE"
// throws.
if ((await Repository.GetAll()
                .AsNoTracking()
                .Select(t => t.Name)
                .ToListAsync())
                .Any(tag => tag.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new AlreadyExistsException();
            }

            var tag = await Repository.InsertAsync(new Tag
            {
                Name = name,
                Id = Guid.NewGuid(),
                Color = color,
            });

            return ObjectMapper.Map<TagDto>(tag);
        }

        public async Task<TagDto> UpdateAsync(Guid id, string currentName, string newName, string newColor)
        {
            // A clash is ignored only when the caller's currentName equals newName exactly; the
            // stored name of the tag is not consulted for that.
            if ((await Repository.GetAll().AsNoTracking().Select(t => t.Name).ToListAsync()).Any(tag => tag.Equals(newName, StringComparison.OrdinalIgnoreCase)) && currentName != newName)
            {
                throw new AlreadyExistsException();
            }

            // This loads the stored Tag and changes only its name and colour, so every other
            // field keeps its stored value.
            var tag = await Repository.GetAsync(id);
            tag.Name = newName;
            tag.Color = newColor;
            tag = await Repository.UpdateAsync(tag);

            return ObjectMapper.Map<TagDto>(tag);
        }
    }
}
