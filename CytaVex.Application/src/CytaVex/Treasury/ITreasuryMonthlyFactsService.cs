using System.Threading.Tasks;

namespace CytaVex.Treasury;

/// <summary>
/// Les faits de trésorerie du mois.
/// </summary>
public interface ITreasuryMonthlyFactsService
{
    /// <summary>
    /// Month is a number with the year, both given by the caller.
    /// </summary>
    Task<TreasuryMonthlyFactsDto> FactsAsync(int year, int month);
}
