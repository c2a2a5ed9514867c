using System.Threading.Tasks;

namespace CytaVex.Sav;

/// <summary>
/// Rapport de levée des réserves.
/// </summary>
public interface IReserveClearanceReportService
{
    /// <summary>
    /// BuildAsync produces the report. OpenAsync also returns the DTO after presenting it.
    /// </summary>
    Task<ClearanceReportDto> BuildAsync(ClearanceReportRequestDto request);
    Task<ClearanceReportDto> OpenAsync(ClearanceReportRequestDto request);
}
