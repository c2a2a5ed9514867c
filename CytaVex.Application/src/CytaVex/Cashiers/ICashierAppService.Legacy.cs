/*
 * Defines the cashier service contract. It adds summary and bulk operations to ABP's generic CRUD
 * over GetCashierDto, which takes CreateCashierDto for inserts, EditCashierDto for updates and
 * PagedCashierResultRequestDto for listing. The additions cover overall balances, incoming and
 * outgoing sums for a duration filter, and a payment lookup. They also cover removal of cash
 * records by client, supplier or project, and a supplier's payment total within a project.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using cytaVex.Cashiers.Dtos;
using cytaVex.Enums;
using System.Threading.Tasks;

namespace cytaVex.Cashiers
{
    public interface ICashierAppService : IAsyncCrudAppService<GetCashierDto, System.Guid, PagedCashierResultRequestDto, CreateCashierDto, EditCashierDto>
    {
        Task<double> GetOverAllBalance();
        Task<double> GetOverAllDebtBalance();
        Task<double> GetInMoneyAmount(DurationFilterTypes durationFilterTypes);
        Task<double> GetOutMoneyAmount(DurationFilterTypes durationFilterTypes);
        Task<PagedResultDto<GetCashierDto>> GetPagedResult(PagedCashierResultRequestDto input);
        Task<decimal?> GetPaymentByInputAsync(InputCashPaymentDto input);
        /// <summary>
        /// Each bulk removal reports its outcome as a bool instead of throwing a result type.
        /// </summary>
        Task<bool> RemovedClientCashByClientIdAsync(System.Guid clientId);
        Task<bool> RemovedSupplierCashByClientIdAsync(System.Guid supplierId);
        Task<bool> RemovedPaymentsByProjectId(System.Guid projectId);
        Task<decimal> GetSupplierProjectPaymentAsync(System.Guid supplierId, System.Guid projectId);
        /// <summary>
        /// This is an overload that takes the whole DTO, alongside the inherited delete that takes
        /// only an id.
        /// </summary>
        Task DeleteAsync(GetCashierDto cashierDto);
    }
}
