    /*
     * Group service contract: inherited async CRUD on GroupDto keyed by Guid, plus a list read and
     * name-based create and update overloads.
     */
    using Abp.Application.Services;
using cytaVex.Clients.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

    namespace cytaVex.Clients
    {
        public interface IGroupAppService :
        IAsyncCrudAppService<GroupDto, Guid>
        {
            Task<List<GroupDto>> GetAllGroupDto();

            /// <summary>
            /// A lone string argument selects this overload over the inherited
            /// CreateAsync(GroupDto).
            /// </summary>
            Task<GroupDto> CreateAsync(string name);

            Task<GroupDto> UpdateAsync(Guid id, string currentName, string newName);
        }
    }
