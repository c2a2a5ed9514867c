using CytaVex.Carriers;

namespace CytaVex.Chantier;

/// <summary>
/// Budget par phase — voir <see cref="PhaseBudgetReportDto"/>.
/// </summary>
public interface IPhaseBudgetService
{
    /// <summary>
    /// Budget report of a site by phase.
    /// </summary>
    Task<PhaseBudgetReportDto> GetReportAsync(CarrierRef site);

	/// <summary>Enregistre le budget d'une phase.</summary>
	Task SaveBudgetAsync(Guid phaseId, decimal? budget);
}
