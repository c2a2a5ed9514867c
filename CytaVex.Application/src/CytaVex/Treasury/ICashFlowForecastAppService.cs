/*
 * Builds a cash flow forecast from one request object.
 */
using System.Threading.Tasks;

namespace CytaVex.Treasury;

public interface ICashFlowForecastAppService
{
    Task<CashFlowForecastDto> BuildAsync(CashFlowForecastRequestDto request);
}
