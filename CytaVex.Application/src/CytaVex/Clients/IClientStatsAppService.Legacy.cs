/*
 * Defines a CRUD contract over ClientStatsDto plus one entry point that recalculates payments.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Clients.Dtos;
using System;
using System.Threading.Tasks;

namespace cytaVex.Clients
{
    public interface IClientStatsAppService : IAsyncCrudAppService<ClientStatsDto, Guid, PagedClientResultRequestDto>
    {
        /// <summary>
        /// Both ids are nullable, and appartmentId defaults to null when omitted.
        /// </summary>
        Task CalculatePayment(Guid? clientId, Guid? appartmentId = null);
    }
}
