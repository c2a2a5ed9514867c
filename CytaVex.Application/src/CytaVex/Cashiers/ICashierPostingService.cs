/*
 * Posts or unposts one cash operation by id. GetUnpostedIdsAsync lists unposted operations in an
 * optional date range, and PostMissingAsync posts them.
 */
namespace CytaVex.Cashiers;

/// <summary>Comptabilisation des opérations de caisse.</summary>
public interface ICashierPostingService
{
    Task<CashierPostingResultDto> PostAsync(Guid cashierId);

    Task UnpostAsync(Guid cashierId);

    Task<int> PostMissingAsync(DateTime? from = null, DateTime? to = null);

    Task<List<Guid>> GetUnpostedIdsAsync(DateTime? from = null, DateTime? to = null);
}
