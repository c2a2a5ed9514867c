/*
 * Serves client records from a repository of Client entities keyed by Guid, taking create, update
 * and delete from ABP's AsyncCrudAppService and adding read queries. Each query reads through the
 * repository, untracked except in the blank-search branch. Results are then mapped to GetClientDto
 * through ObjectMapper, or projected straight to SelectItemDto. The injected repository is the
 * only state.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Repositories;
using cytaVex.Clients.Dtos;
using cytaVex.Projects.Clients.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Clients
{
    public class ClientAppService : AsyncCrudAppService<Client, GetClientDto, Guid, PagedClientResultRequestDto, CreateClientDto, EditClientDto>
        , IClientAppService
    {
        public ClientAppService(IRepository<Client, Guid> repository)
            : base(repository)
        {
        }

        public async Task<List<GetClientDto>> GetClientsAsync()
        {
            // Loads every client in full with no paging or ordering, so the cost grows with the
            // table.
            var clients = Repository.GetAll()
                .AsNoTracking()
                .ToList();

            return ObjectMapper.Map<List<GetClientDto>>(clients);
        }

        public async Task<GetClientDto> GetClientByIdAsync(Guid id)
        {
            // ClientStats is included so the mapped DTO carries the stats; a non-matching id
            // yields null rather than an exception.
            var client = Repository.GetAll()
                .Include(s => s.ClientStats)
                .AsNoTracking()
                .FirstOrDefault(s => s.Id == id);

            if (client == null)
            {
                return null;
            }

            var result = ObjectMapper.Map<GetClientDto>(client);

            // A client with no stats row still gets a zeroed stats object, so callers can read its
            // counts without a null check.
            if (result.ClientStats == null)
            {
                result.ClientStats = new ClientStatsDto
                {
                    AppartmentCount = 0,
                    LocauxCount = 0,
                    ParkingCount = 0,
                    TotalPayment = 0,
                    PrograssBar = 0,
                    RestTotalPayment = 0
                };
            }

            return result;
        }

        public async Task<List<SelectItemDto>> GetShortClientsListAsync()
        {
            // The projection runs in the query, so only Id and the names are read; Name joins them
            // with a space, e.g. "Ana" and "Diaz" give "Ana Diaz", ordered by first name only.
            return await Repository.GetAll()
                .AsNoTracking()
                .OrderBy(x => x.FirstName)
                .Select(s => new SelectItemDto
                {
                    Id = s.Id,
                    Name = string.Format("{0} {1}", s.FirstName, s.LastName)
                })
                .ToListAsync();
        }

        public override async Task<PagedResultDto<GetClientDto>> GetAllAsync(PagedClientResultRequestDto input)
        {
            var query = Repository.GetAllIncluding(c => c.ClientStats)
                .AsNoTracking();

            // Counted before Skip and Take so the total covers all clients: with 53 clients,
            // SkipCount 20 and MaxResultCount 10, totalCount is 53 and the page holds the 21st to
            // 30th newest.
            var totalCount = await query.CountAsync();

            var clients = await query
                .OrderByDescending(s => s.CreationTime)
                .Skip(input.SkipCount)
                .Take(input.MaxResultCount)
                .ToListAsync();

            return new PagedResultDto<GetClientDto>(totalCount, ObjectMapper.Map<List<GetClientDto>>(clients));
        }

        public async Task<int> GetClientsCountAsync()
        {
            return await Repository.CountAsync();
        }

        public async Task<List<GetClientDto>> GetClientsBySearchAsync(string searchText, int maxCount = 10)
        {
            // A null or blank search returns the first maxCount clients in store order.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                var firstClients = await Repository.GetAll()
                    .Take(maxCount)
                    .ToListAsync();

                return ObjectMapper.Map<List<GetClientDto>>(firstClients);
            }

            // Trimmed and lower-cased to match lower-cased names by substring, e.g. "  AN "
            // becomes "an" and matches "Jane" or "Anderson".
            searchText = searchText.Trim().ToLower();

            var clients = await Repository.GetAll()
                .AsNoTracking()
                .Where(client => client.FirstName.ToLower().Contains(searchText)
                              || client.LastName.ToLower().Contains(searchText))
                .Take(maxCount)
                .ToListAsync();

            return ObjectMapper.Map<List<GetClientDto>>(clients);
        }
    }
}
