/*
 * Defines the client service contract. It extends ABP's generic CRUD over GetClientDto, with
 * separate create and edit DTOs and a paged request, adding a full list, lookup by id, a short
 * select list, a count and a text search.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Abp.Domain.Repositories;
using Abp.Runtime.Validation;
using cytaVex.Cashiers.Dtos;
using cytaVex.Clients.Dtos;
using cytaVex.Enums;
using cytaVex.Exceptions;
using cytaVex.Projects;
using cytaVex.Projects.Clients.Dtos;
using cytaVex.Projects.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Clients
{
    public interface IClientAppService : IAsyncCrudAppService<GetClientDto, Guid, PagedClientResultRequestDto, CreateClientDto, EditClientDto>
    {
        Task<List<GetClientDto>> GetClientsAsync();
        Task<GetClientDto> GetClientByIdAsync(Guid id);
        Task<List<SelectItemDto>> GetShortClientsListAsync();
        /// <summary>
        /// This has the same signature as the inherited paged GetAllAsync, so one implementing
        /// method satisfies both.
        /// </summary>
        Task<PagedResultDto<GetClientDto>> GetAllAsync(PagedClientResultRequestDto input);
        Task<int> GetClientsCountAsync();
        /// <summary>
        /// When the caller omits maxCount, at most 10 matches are requested.
        /// </summary>
        Task<List<GetClientDto>> GetClientsBySearchAsync(string searchText, int maxCount = 10);
    }
}
