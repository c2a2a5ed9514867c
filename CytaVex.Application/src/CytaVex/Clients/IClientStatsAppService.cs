/*
 * Declares create, read, update and delete over ClientStatsDto, where create takes and returns the
 * same DTO type, plus a payment calculation.
 */
using System;
using System.Threading.Tasks;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;

namespace CytaVex.Clients
{
    public interface IClientStatsAppService
    {
        Task<ClientStatsDto> GetAsync(Guid id);
        Task<PagedResultDto<ClientStatsDto>> GetAllAsync(PagedInputDto input);
        Task<ClientStatsDto> CreateAsync(ClientStatsDto input);
        Task UpdateAsync(ClientStatsDto input);
        Task DeleteAsync(Guid id);
        /// <summary>
        /// clientId is nullable, so a caller may pass no client.
        /// </summary>
        Task CalculatePayment(Guid? clientId);
    }
}
