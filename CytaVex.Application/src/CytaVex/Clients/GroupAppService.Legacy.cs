/*
 * Creates, lists and renames groups, keeping group names unique regardless of case. Create and
 * rename both read every stored name without change tracking. They throw AlreadyExistsException on
 * a clash, and otherwise write through the repository and map the saved entity to a GroupDto.
 */
using cytaVex.Clients.Dtos;
using cytaVex.Exceptions;
using System;
using System.Collections.Generic;
using Abp.Application.Services;
using Abp.Domain.Repositories;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Clients
{
    public class GroupAppService : AsyncCrudAppService<Group, GroupDto, Guid>, IGroupAppService
    {
        public GroupAppService(IRepository<Group, Guid> repository) : base(repository)
        {
        }

        public async Task<List<GroupDto>> GetAllGroupDto()
        {
            var groups = await Repository.GetAll().AsNoTracking().ToListAsync();
            return ObjectMapper.Map<List<GroupDto>>(groups);
        }

        /// <summary>
        /// A new Guid is assigned here before insertion; an existing "Admins" makes "admins" throw.
        /// </summary>
        public async System.Threading.Tasks.Task<GroupDto> CreateAsync(string name) {
            var tags = await Repository.GetAll().AsNoTracking().Select(g => g.Name).ToListAsync();
            if (tags.Any(tag => tag.Equals(name, StringComparison.OrdinalIgnoreCase))) {
                throw new AlreadyExistsException();
            }
            var group = await Repository.InsertAsync(new Group { Name = name, Id  = Guid.NewGuid()});
            return ObjectMapper.Map<GroupDto>(group);
        }

        public async System.Threading.Tasks.Task<GroupDto> UpdateAsync(Guid id, string currentName, string newName) {
            var tags = await Repository.GetAll().AsNoTracking().Select(g => g.Name).ToListAsync();
            // The clash is excused only when the caller's currentName equals newName exactly, so
            // "Admins" to "Admins" passes but "Admins" to "ADMINS" throws.
            if (tags.Any(tag => tag.Equals(newName, StringComparison.OrdinalIgnoreCase)) && currentName != newName) {
                throw new AlreadyExistsException();
            }
            // The stored group is loaded and only its Name is changed; its other properties are
            // kept.
            var group = await Repository.GetAsync(id);
            group.Name = newName;
            group = await Repository.UpdateAsync(group);
            return ObjectMapper.Map<GroupDto>(group);
        }
    }
}
